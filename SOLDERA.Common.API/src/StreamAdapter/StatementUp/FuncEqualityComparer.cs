/*
 * Adapts delegates to IEqualityComparer<T>, for example for LINQ Distinct or for dictionaries.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp {
    using System;
    using System.Collections.Generic;
    public class FuncEqualityComparer<T> : IEqualityComparer<T> {
        private readonly Func<T, T, bool> _comparer;
        private readonly Func<T, int> _hash;

        /// <summary>
        /// Every value hashes to 0, so hash-based collections fall back to comparing items one by
        /// one with the comparer. Results stay correct, but lookups become linear.
        /// </summary>
        public FuncEqualityComparer(Func<T, T, bool> comparer) : this(comparer, t => 0)
        {
        }

        /// <summary>
        /// The hash must agree with the comparer, meaning that items it calls equal must get the
        /// same hash.
        /// </summary>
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
