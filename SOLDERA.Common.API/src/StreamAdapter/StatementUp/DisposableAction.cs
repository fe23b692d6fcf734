/*
 * Wraps an Action as an IDisposable, and offers static helpers that record groups of disposables
 * in a shared list and dispose them later. AddDispose appends a single group that holds both
 * arrays. TryDispose walks the groups in the order they were added and disposes each group's
 * members in reverse.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp {
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    internal class DisposableAction : IDisposable
    {
        public static void AddDispose(IList<IList<IDisposable>> disposables, IDisposable[] units1, IDisposable[] units2)
        {
            // Locks the shared outer list so that concurrent callers can add groups safely.
            lock (disposables)
            {
                var units = new List<IDisposable>();
                units.AddRange(units1);
                units.AddRange(units2);
                // The units of units1 come before those of units2, so TryDispose disposes units2
                // first.
                disposables.Add(units);
            }
        }
        public static void TryDispose(IList<IList<IDisposable>> disposables)
        {
            // The first exception thrown by any Dispose call stops the remaining disposals and is
            // swallowed. Groups are never removed from the list, so a second call disposes them
            // again.
            try
            {
                lock (disposables)
                {
                    foreach (var ds in disposables.ToArray())
                    {
                        if (ds != null)
                        {
                            lock (ds)
                            {
                                // Reverse order releases the units added last before the units
                                // they may depend on. Null entries are skipped.
                                foreach (var d in ds.Reverse().ToArray())
                                {
                                    if (d != null)
                                    {
                                        d.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch {
                //ignore 
            }
        }
        Action dispose;
        public DisposableAction(Action dispose)
        {
            this.dispose = dispose;
        }
        public void Dispose()
        {
            // Runs the wrapped action each time Dispose is called.
            dispose();
        }
    }
}
