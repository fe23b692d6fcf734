/*
 * Gathers helpers for dynamic and dictionary objects, retry wrapping, batching, parallel runs and
 * DataTable tweaks. LogMsgHelper keeps the tokens of the last five messages inside a
 * caller-supplied context, so a repeat prints a dot instead of the full text. ObjectAccessor keeps
 * a static, locked set of picked extrusables, which DropExtrusable later tears down, each drivee
 * before its driver.
 */
using SOLDERA.API.TORLENO.Util.Flyaway;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace SOLDERA.API.TORLENO.StatementUp
{
	public static class LogMsgHelper
	{
		public static void WriteMsg(string msg, Exception ex, int level, Action<string, Exception, int> @operator, object contextContainerObj, string tokenKey= "@LogMsgHelper@WriteMsg@TokenLoged")
		{
			IDictionary<string, object> contextContainer;
			// Only a string-keyed dictionary or an ExpandoObject is accepted. A null container
			// fails at GetType.
			if (contextContainerObj is IDictionary<string, object>)
			{
				contextContainer = (IDictionary<string, object>)contextContainerObj;
			}
			else if(contextContainerObj is System.Dynamic.ExpandoObject)
			{
				contextContainer=ObjectAccessor.GetDictionary((System.Dynamic.ExpandoObject)contextContainerObj);
			}
			else
			{
				throw new ArgumentException(string.Format("{0} not expected", contextContainerObj.GetType()));
			}

			int[] tokens;
			lock(contextContainer)
			{
				if (!contextContainer.ContainsKey(tokenKey))
				{
					const int tokenLength = 5;
					contextContainer.Add(tokenKey, new int[tokenLength]);
				}
				tokens = (int[])contextContainer[tokenKey];
			}

			// Token mixes message, exception and level hashes; only a hash collision, including a
			// token of 0 matching the zero-filled initial array, reports a new message as a duplicate.
			var token = unchecked((msg.GetHashCode() + (ex == null ? 0 : ex.GetHashCode())) * 31 + level);
			if (tokens.Any(t => t == token))
			{
				@operator(".", null, level);
				return;
			}

			@operator(Environment.NewLine, null, level);
			@operator(msg, ex, level);

			// The window slides: the oldest of the five tokens is dropped and the new one
			// appended. A message repeated after five others is therefore written in full again.
			contextContainer[tokenKey] = tokens.Skip(1).Concat(new[] { token}).ToArray();
		}
	}

	public static class ObjectAccessor
	{
		public static object NewWritable(object anonymous)
		{
			// Round-tripping through JSON turns an anonymous object, whose properties are
			// read-only, into an ExpandoObject whose members can be set.
			var jsonString = System.Web.Helpers.Json.Encode(anonymous);
			var jsonContainer = System.Web.Helpers.Json.Decode(jsonString);
			return jsonContainer;
		}

		private static HashSet<IExtrusable> pickedExtrusables = new HashSet<IExtrusable>();


		/// <summary>
		/// wrapCall may decorate the call once; null keeps it as is. On any exception,
		/// exceptionCall gets the error, the wrapped call and retryCall. Invoking retryCall runs
		/// the try again, so the handler decides whether and how often to retry.
		/// </summary>
		public static Func<T> WrapAsTryInvoke<T>(this Func<T> call, Func<Func<T>, Func<T>> wrapCall, Func<Exception, Func<T>, Func<T>, T> exceptionCall)
		{
			var callWrapped = (wrapCall ?? (srcCall => srcCall))(call);

			return () =>
			{
				Func<T> retryCall = null;
				retryCall = () =>
				{
					try
					{
						return callWrapped();
					}
					catch (Exception ex)
					{
						return exceptionCall(ex, callWrapped, retryCall);
					}
				};
				var rst = retryCall();
				return rst;
			};
		}

		public static T GetPrivateField<T>(object o, string member)
		{
			Type userType = o.GetType();
			return (T)userType.GetField(member, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// IEnumerable is consumed in an iterate pass. size argument sets size of each batch
		/// </summary>
		public static IEnumerable<IEnumerable<T>> GroupBySize<T>(this IEnumerable<T> sequence, int size)
		{
			// Items are numbered and grouped by index divided by size. With size 2, indexes 0 to 4
			// fall into groups 0, 0, 1, 1, 2.
			return
				sequence.Select((s, i) => new { Value = s, Index = i }).GroupBy(item => item.Index / size, item => item.Value);
		}

		public static IEnumerable<IEnumerable<T>> GroupBySize2<T>(this IEnumerable<T> sequence, int size)
		{
			// All batches share one enumerator, so ToArray must read each batch fully before the
			// next starts. The next callback records whether MoveNext succeeded, and the loop
			// stops after a batch that ran out. Five items with size 2 give [a,b], [c,d], [e].
			var enumerator = sequence.GetEnumerator();
			var isNext = true;
			Action<bool> next = value => isNext = value;
			while (isNext) yield return GroupBySize3(enumerator, size, next).ToArray();
		}

		public static IEnumerable<T> GroupBySize3<T>(IEnumerator<T> enumerator, int size, Action<bool> next)
		{
			for (var i = 0; i < size; i++)
			{
				var result = enumerator.MoveNext();
				next(result);
				if (!result) yield break;

				yield return enumerator.Current;
			}
		}

		public static void ParallelGroupAction<T>(this IEnumerable<T> sequence, int size, Action<T[]> action,
			ParallelOptions parallelOptions)
		{
			var g2Coll = sequence.GroupBySize2(size);
			// Batches are built one after another from the shared enumerator, and Parallel.ForEach
			// runs action on them concurrently under the given options.
			Parallel.ForEach(g2Coll, parallelOptions, g2 => action(g2.ToArray()));
		}

		public static Dictionary<string, object> DictionaryClone(IDictionary<string, object> dic)
		{
			// Nested string-keyed dictionaries are copied recursively. Any other value is carried
			// over without cloning.
			var newDic = dic.ToDictionary(i => i.Key, i => i.Value is IDictionary<string, object>
				? DictionaryClone((IDictionary<string, object>)i.Value)
				: i.Value);
			return newDic;
		}

		/// <summary>
		/// Returns the instance already stored for an equal key, adding the argument on first
		/// sight, so equal values collapse to one instance.
		/// </summary>
		public static TKey GetAsListItem<TKey>(this IDictionary<TKey, TKey> listingable, TKey characterable)
		{
			if (listingable.ContainsKey(characterable))
				return listingable[characterable];

			listingable.Add(characterable, characterable);
			return characterable;
		}

		public static void PickExtrusable(IExtrusable extrusable)
		{
			lock (pickedExtrusables)
			{
				pickedExtrusables.Add(extrusable);
			}
		}

		public static void DropExtrusable(IExtrusable extrusable, Func<Action, Action> dispose)
		{
			dispose = dispose ?? (d =>d);
			// Disposes obj through the dispose wrapper when it is IDisposable, and clears an
			// IDriverInject by injecting null.
			var disposeFunction = new Action<object>(obj =>
			{
				Action disposeAction = null;
				if (obj is IDisposable)
				{
					dispose(disposeAction == null ? disposeAction = (() => ((IDisposable)obj).Dispose()) : disposeAction)();
				}
				if (obj is IDriverInject)
				{
					((IDriverInject)obj).Inject(null);
				}
			});
			
			// A driver's drivee is dropped recursively first, then itself disposed, and only then
			// is the extrusable handled.
			if (extrusable is IDriver)
			{
				var drivee = ((IDriver)extrusable).Drivee;
				if (drivee != null)
				{
					if (drivee is IExtrusable)
					{
						DropExtrusable((IExtrusable)drivee, dispose);
					}
					disposeFunction(drivee);
				}
			}

			disposeFunction(extrusable);
		}

		public static void DropExtrusable(Func<Action, Action> dispose = null, Func<IExtrusable, bool> filter = null)
		{
			// By default only items whose IsExtrusion is true are dropped. ToArray lets the set be
			// changed while looping.
			filter = filter ?? (extrusable => extrusable.IsExtrusion);
			lock (pickedExtrusables)
			{
				foreach (var pickedExtrusable in pickedExtrusables.ToArray())
				{
					if (filter(pickedExtrusable))
					{
						DropExtrusable(pickedExtrusable, dispose);
						pickedExtrusables.Remove(pickedExtrusable);
					}
				}
			}
		}

		#region xtend function of system.data

		public static void AddNew(this DataColumnCollection coll, DataColumn col)
		{
			if (!coll.Contains(col.ColumnName))
			{
				coll.Add(col);
			}
		}

		public static DataTable CloneWithSchema(this DataTable anyDataTable)
		{
			var newDataTable = anyDataTable.Clone();
			return newDataTable;			
		}

		public static T GetDynamicProperty<T>(this object anonymous, string name)
		{
			if (anonymous is System.Dynamic.ExpandoObject)
			{
				var dict = GetDictionary((System.Dynamic.ExpandoObject)anonymous);

				if(!dict.ContainsKey(name)) return default(T);

				return (T)dict[name];
			}
			else
			{
				var prop = anonymous.GetType().GetProperty(name);
				return prop==null?default(T):(T)prop.GetValue(anonymous, null);
			}
		}

		public static IDictionary<string, object> GetDictionary(this System.Dynamic.ExpandoObject o)
		{
			var dic = (IDictionary<string, object>)o;
			return dic;
		}

		#endregion
	}
}
