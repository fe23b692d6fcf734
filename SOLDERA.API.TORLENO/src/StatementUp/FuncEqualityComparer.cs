/*
 * Adapts delegates to IEqualityComparer<T> by forwarding Equals and GetHashCode to the supplied
 * functions.
 */
using System;

namespace SOLDERA.API.TORLENO.StatementUp
{
    public class FuncEqualityComparer<T> : System.Collections.Generic.IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _comparer;
        private readonly Func<T, int> _hash;

        /// <summary>
        /// The one-argument form hashes every value to 0, so hash-based collections fall back on
        /// the comparer for every pair.
        /// </summary>
        public FuncEqualityComparer(Func<T, T, bool> comparer)
            : this(comparer, t => 0)
        {
        }

        public FuncEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hash)
        {
            _comparer = comparer;
            _hash = hash;
        }

        public bool Equals(T x, T y)
        {
            return _comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _hash(obj);
        }
    }
}
