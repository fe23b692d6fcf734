/*
 * Builds IComparer instances from delegates and chains them into comparers that compare by several
 * keys in turn, as in a sort over several columns. The generic FactorKeyComparer does the
 * chaining. The dictionary and DataRow overloads only supply how to read one key's value from an
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.StatementUp
{
    public class FunctionalComparer<T> : IComparer<T>
    {
        private Func<T, T, int> comparer;
        public FunctionalComparer(Func<T, T, int> comparer)
        {
            this.comparer = comparer;
        }

        public static IComparer<T> Create(Func<T, T, int> comparer)
        {
            return new FunctionalComparer<T>(comparer);
        }

        #region IComparer<T> Members

        public int Compare(T x, T y)
        {
            return comparer(x, y);
        }

        #endregion
    }

    public static class FunctionalComparerHelper
    {
        public static IComparer<T> FactorKeyComparer<T, TKey, TFactor>(TKey[] keys, Func<T, TKey, TFactor> getFactor, Func<TFactor, TFactor, int> comparer)
        {
            Func<TKey, IComparer<T>> factorComparer = counter =>
                FunctionalComparer<T>.Create((a, b) => comparer(getFactor(a, counter), getFactor(b, counter)));

            return FunctionalComparer<T>.Create((a, b) =>
            {
                // Keys are tried in array order and the first nonzero result wins. With keys
                // {"A","B"}, rows that tie on A are ordered by B. Select is lazy, so later keys
                // are not read once one differs. An empty key array makes all items compare equal.
                foreach (var factorResult in keys.Select(x => factorComparer(x).Compare(a, b)))
                {
                    if (factorResult != 0)
                        return factorResult;
                }
                return 0;
            });
        }

        public static IComparer<IDictionary<TKey, TValue>> FactorKeyComparer<TKey, TValue>(TKey[] keys, Func<TValue, TValue, int> comparer)
        {
            return FactorKeyComparer(keys, (IDictionary<TKey, TValue> item, TKey key) => item[key], comparer);
        }

        public static IComparer<System.Data.DataRow> FactorKeyComparer<TFactor>(string[] keys, Func<object, TFactor> getFactor, Func<TFactor, TFactor, int> comparer)
        {
            return FactorKeyComparer(keys, (System.Data.DataRow row, string column) => getFactor(row[column]), comparer);
        }
    }
}
