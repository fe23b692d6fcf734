/*
 * Shared extension helpers. The first group covers retrying calls, reading private fields, dynamic
 * property reads, and splitting sequences into fixed-size chunks that can be processed in
 * parallel. The extrusion helpers keep a static, lock-guarded set of registered objects.
 * PickExtrusable adds objects to that set. The parameterless DropExtrusable later tears down every
 * registered object that passes a filter: it disposes the object and its Drivee chain and clears
 * injected drivers, then removes the object from the set. The remaining helpers clone nested
 * dictionaries and extend DataTable columns.
 */
using SOLDERALog;
using HtmlAgilityPack;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Web.Helpers;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public static class ObjectAccessor
    {
        /// <summary>
        /// Anonymous Json Writable
        /// </summary>
        /// <returns></returns>
        public static dynamic NewWritable ( object anonymous )
        {
            // Anonymous-type properties are read-only, so the value is round-tripped through JSON
            // into a dynamic object; only JSON-representable property values carry over.
            return Json.Decode(Json.Encode(anonymous));
        }

        public static Func<T> WrapAsTryInvoke<T> ( this Func<T> call,
            Func<Func<T>, Func<T>> wrapCall,
             Func<Exception, Func<T>, Func<T>, T> exceptionCall ) {
            // A null wrapCall means identity, so the original call is the one that is tried.
            var wrappedCall = (wrapCall ?? ( c => c )).Invoke(call);

            return () =>
            {
                // Declared as null first so the lambda below can refer to itself. exceptionCall
                // gets both delegates: it can call retryCall to rerun with the same catch, call
                // wrappedCall to run without one, or return a fallback.
                Func<T> retryCall = null;

                retryCall = () =>
                {
                    try
                    {                        
                        return wrappedCall();
                    }
                    catch (Exception ex)
                    {
                        return exceptionCall(ex, wrappedCall, retryCall);
                    }
                };
                
                return retryCall();
            };
        }

        /// <summary>
        /// Get private Field of an object (same as module internal)
        /// </summary>
        public static T GetPrivateField<T> ( object @object, string member ) {
            // Only instance fields declared on the runtime type are searched, not private fields
            // of base classes. If no such field exists, GetField yields null and the call throws
            // NullReferenceException.
            return (T)@object.GetType().GetField(member, BindingFlags.Instance | BindingFlags.NonPublic).GetValue( @object);
        }

        public static IEnumerable<IEnumerable<T>> GroupBySize<T> ( this IEnumerable<T> sequence, int size )
        {
            // Integer division turns positions into group keys. With size 3, indices 0–2 get key 0
            // and indices 3–5 get key 1. GroupBy buffers the whole sequence first.
            return sequence.Select(( s, i ) => new { Value = s, Index = i })
                           .GroupBy(item => item.Index / size, item => item.Value );
        }

        public static IEnumerable<IEnumerable<T>> GroupBySize2<T> ( this IEnumerable<T> sequence,  int size )
        {
            // All chunks draw from this one enumerator, so each chunk is materialized with ToArray
            // before the next is started. The loop stops once the inner method reports that
            // MoveNext failed. With 5 items and size 2, the chunks are [a,b], [c,d], [e].
            var enumerator = sequence.GetEnumerator();

            var isNext = true;
            Action<bool> next = ( value ) => { isNext = value; };
            while (isNext) {
                yield return GroupBySize3( enumerator, size, next ).ToArray();
            }
        }

        /// <summary>
        /// Takes up to size items from the shared enumerator. Each MoveNext result is reported
        /// through next, so the caller's loop learns when the source is exhausted.
        /// </summary>
        public static IEnumerable<T> GroupBySize3<T>( IEnumerator<T> enumerator, int size, Action<bool> next ) {
            for ( var i = 0; i < size; i++ ) {
                var n = enumerator.MoveNext();
                next( n );
                if ( !n ) break;
                yield return enumerator.Current;
            }
        }

        public static void ParallelGroupAction<T>( this IEnumerable<T> sequence, int size,
            Action< T[] > action, ParallelOptions parallelOptions )
        {
            // The chunks are produced lazily, one after another, and then run concurrently within
            // the limits and cancellation of parallelOptions.
            Parallel.ForEach( sequence.GroupBySize2( size ), parallelOptions, g2 => {
                action(g2.ToArray());
            } );
        }

        #region For Extruding

        public static Dictionary<string, object> DictionaryClone( IDictionary<string, object> dic )
        {
            // Only values that are themselves IDictionary<string, object> are copied recursively.
            // Lists and other objects stay shared by reference with the source.
            return dic.ToDictionary(i => i.Key, i =>
                            i.Value is IDictionary<string, object> 
                            ? DictionaryClone( (IDictionary<string, object>)i.Value )
                            : i.Value );
        }

        /// <summary>
        /// Optimize Listing
        /// </summary>
        public static T GetAsListItem<T>( this IDictionary<T, T> listingable, T characterable ) {
            // Interns values: the first equal value added becomes the stored instance, and later
            // equal values return that instance. Example: two separate equal strings both resolve
            // to the first one.
            if ( listingable.ContainsKey( characterable ) ) return listingable[ characterable ];
            listingable.Add( characterable, characterable );
            return characterable;
        }

        /// <summary>
        /// Static registry shared by all threads. Every access locks the set itself, and duplicates
        /// are decided by the objects' equality.
        /// </summary>
        private static HashSet<IExtrusable> pickedExtrusables = new HashSet<IExtrusable>();

        public static void PickExtrusable( this IExtrusable extrusable ) {
            lock ( pickedExtrusables ) pickedExtrusables.Add( extrusable );
        }

        public static void DropExtrusable( IExtrusable extrusable,
            Func<Action, Action> dispose )
        {
            // The dispose proxy receives each teardown action and returns the action that is run
            // at once. A null proxy runs it unchanged.
            dispose = dispose ?? ( d => d );

            // Disposes the object and a disposable Drivee, then clears an injected driver by
            // passing null.
            Action<dynamic> exdispose = ( obj ) => {
                if ( obj is IDisposable )
                    dispose(() => { ((IDisposable)obj).Dispose(); })();
                
                if ( obj is IDriver ) {
                    var drivee = ((IDriver)obj).Drivee as IDisposable;
                    if ( drivee != null ) dispose(() => { drivee.Dispose(); })();                
                }

                if ( obj is IDriverInject )
                    ((IDriverInject)obj).Inject( null );
            };

            // For a driver, the Drivee chain is torn down first, recursing while Drivees are
            // extrusable, and only then is the outer object handled.
            if ( extrusable is IDriver )
            {
                var drivee = ((IDriver)extrusable).Drivee;
                if ( drivee != null )
                {
                    if ( drivee is IExtrusable )
                        DropExtrusable( (IExtrusable)drivee, dispose );                    
                    exdispose( drivee );
                }
            }
            

            exdispose( extrusable );
        }

        /// <summary>
        /// Operations Extrusion Ending
        /// </summary>        
        /// <param name="dispose">dispose-proxy</param>
        /// <param name="filter">isCandidate</param>
        public static void DropExtrusable( 
            Func<Action, Action> dispose = null, 
            Func<IExtrusable, bool> filter = null )
        {
            // By default only objects whose IsExtrusion is true are dropped.
            filter = filter ?? (extrusable =>  extrusable.IsExtrusion);

            lock ( pickedExtrusables) {                
                // Iterates over a snapshot so that Remove inside the loop does not invalidate the
                // enumeration. The lock is held during all disposal, so PickExtrusable calls on
                // other threads wait until it finishes.
                foreach ( var extrusable in pickedExtrusables.ToArray() ) 
                    if ( filter( extrusable ) )
                    {
                        DropExtrusable( extrusable, dispose );
                        pickedExtrusables.Remove( extrusable );
                    }
            }
        }

        #endregion
        #region For DataTable

        public static void AddNew( this DataColumnCollection coll, DataColumn col )        
        {
            // Adds the column only when no column with that name exists yet, so repeated calls do
            // nothing.
            if ( !coll.Contains( col.ColumnName ) )
                coll.Add( col );
        }

        public static DataTable CloneWithSchema( this DataTable anyDataTable )
        {
            // DataTable.Clone copies the structure and constraints but no rows.
            var copyDT = anyDataTable.Clone();
            return copyDT;
        }

        #endregion
        #region Dynamic

        public static T GetDynamicProperty<T>( this object anonymous, string name ) {
#           pragma warning disable 618
            // ExpandoObject members are not CLR properties, so they are read through its
            // dictionary. A missing key gives default(T).
            if ( anonymous is ExpandoObject ) {
                var dic = ( (ExpandoObject)anonymous ).GetDictionary();
                return dic.ContainsKey( name )
                    ? (T)dic[ name ]
                    : default( T );
            }
            // Other objects are read through a public instance property. A missing property gives
            // default(T), and a value of another type throws InvalidCastException.
            var prop = anonymous.GetType().GetProperty( name );
            return prop == null
                ? default( T )
                : (T)prop.GetValue( anonymous, null );            
        }

        public static IDictionary<string, object> GetDictionary ( this ExpandoObject o ) {
            // ExpandoObject implements this interface, so the same live object is returned and
            // writes through it change the expando.
            return o;
        }

        public static bool IsNullOrEmpty( this string value ) {
            return string.IsNullOrEmpty( value );
        }

        #endregion

    }
}
