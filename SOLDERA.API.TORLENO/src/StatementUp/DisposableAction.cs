/*
 * Groups disposables into units under a lock on the shared list, and later disposes each unit
 * last-added first. DisposableAction turns any delegate into an IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.StatementUp
{
	class DisposableAction : IDisposable
	{
		private Action dispose;

		public static void AddDispose(IList<IList<IDisposable>> disposables, IDisposable[] units1, IDisposable[] units2)
		{
			lock (disposables)
			{
				var unit = new List<IDisposable>();
				unit.AddRange(units1);
				unit.AddRange(units2);
				disposables.Add(unit);
			}
		}

		public static void TryDispose(IList<IList<IDisposable>> disposables)
		{
			try
			{
				lock (disposables)
				{
					foreach (var disposableUnits in disposables.ToArray())
					{
						if (disposableUnits != null)
						{
							lock (disposableUnits)
							{
								// Reversing disposes the units2 items before the units1 items. Any
								// exception ends the whole pass silently.
								foreach (var d in disposableUnits.ToArray().Reverse())
								{
									if (d != null)
										d.Dispose();
								}
							}
						}
					}
				}
			}
			catch { }
		}

		public DisposableAction(Action dispose)
		{
			this.dispose = dispose;
		}

		public void Dispose()
		{
			dispose();
		}
	}
}
