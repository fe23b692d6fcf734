/*
 * Builds IComparer<T> instances from delegates. The multi-key factory compares two items key by
 * key, taking the first non-zero result. Its dictionary overload reads each key's value. Its
 * DataRow overload reads each column through getFactor.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp {
    using System;
    using System.Collections.Generic;
    using System.Data;
    /// <summary>
    /// refer to http://www.codedigest.com/blog/authorization/functional-comparers
    /// </summary>
    public static class FunctionalComparerHelper {
        public static IComparer<T> FactorKeyComparer<T, TKey, TFactor>(TKey[] keys, Func<T, TKey, TFactor> getFactor, Func<TFactor, TFactor, int> comparer) {
            // Builds a fresh comparer for one key on every comparison.
            Func<TKey, IComparer<T>> factorComparer = (counter) => {
                return new FunctionalComparer<T>((a, b) => {
                    return comparer(getFactor(a, counter), getFactor(b, counter));
                });
            };
            // Keys are compared in order. For keys ["a","b"], items equal on a are ordered by b.
            // Items equal on all keys, or any pair compared with an empty key array, give 0.
            return new FunctionalComparer<T>((a, b) => {
                foreach(var key in keys) {
                    var r = factorComparer(key).Compare(a,b);
                    if(r != 0) {
                        return r;
                    }
                }
                return 0;
            });
        }
        
        public static IComparer<IDictionary<TKey, TValue>> FactorKeyComparer<TKey, TValue>(TKey[] keys, Func<TValue, TValue, int> comparer) {
            return FactorKeyComparer(keys, (IDictionary<TKey, TValue> item, TKey key) => {
                // A key missing from a dictionary makes the indexer throw during sorting.
                return item[key];
            }, comparer);
        }
        public static IComparer<DataRow> FactorKeyComparer<TFactor>(string[] keys, Func<object, TFactor> getFactor, Func<TFactor, TFactor, int> comparer) {
            return FactorKeyComparer(keys, (DataRow row, string column) => {
                // A null cell arrives as DBNull.Value, and an unknown column name makes the
                // indexer throw.
                return getFactor(row[column]);
            }, comparer);
        }
    }
    public class FunctionalComparer<T> : IComparer<T> {
        private Func<T,T, int> comparer;
        public FunctionalComparer(Func<T, T, int> comparer) {
            this.comparer = comparer;
        }
        public static IComparer<T> Create(Func<T, T, int> comparer) {
            return new FunctionalComparer<T>(comparer);
        }
        public int Compare(T x, T y) {
            return comparer(x, y);
        }
    }
}
