/*
 * Builds dynamic connection objects from JSON strings and lets each connection replace default
 * behavior with script code stored in its own properties. GetConnection decodes the string, runs
 * every shared initializer and then the caller's initializer; the initializer from
 * FactorInitConnection fills in the Context members other code reads. The check, handler and
 * flow-reader factories each read a named string property, compile it through ScriptConfig when
 * present, and otherwise use a built-in default. The connection check and the handler lookups also
 * pass through GetInvokeProxy, so an InvokeProxy script on the connection can wrap those calls.
 */
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;
using System.Xml;


namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform {
    public static class ConnectionHelper {
        /// <summary>
        /// Every action here runs on each connection GetConnection builds, before the caller's own
        /// initializer, in the dictionary's enumeration order; the keys only name or replace
        /// entries.
        /// </summary>
        public static readonly IDictionary<string, Action<dynamic>> InitSharedConnectionMap = new Dictionary<string, Action<dynamic>>();

        /// <summary>
        /// Returns uri when it names an existing directory, otherwise the Uri property of uri read
        /// as JSON when that names one, otherwise null.
        /// </summary>
        public static string AsLocalIOUri(string uri) {
            string result = null;
            
            if (string.IsNullOrEmpty(result)) {
                try {
                    if (Directory.Exists(uri)) {
                        result = uri;
                    } 
                }
                catch {
                }
            }
            if (string.IsNullOrEmpty(result)) {
                try {
                    // Any exception, such as text that is not JSON or a missing Uri property, is
                    // swallowed and treated as no match.
                    dynamic index = Json.Decode(uri);
                    if (Directory.Exists((string) index.Uri)) {
                        result = (string) index.Uri;
                    } 
                }
                catch {
                }
            }

            return result;
       }

        /// <summary>
        /// A non-empty InvokeProxy script receives the connection and the original call and returns
        /// the call to run instead. With no script the call comes back unchanged.
        /// </summary>
        public static Func<T> GetInvokeProxy<T>(object connection, Func<T> call) {
            Func<T> _default = call;
            string code = connection.GetDynamicProperty<string>("InvokeProxy");
            // Replacing "<?>" with T's C# name lets one script text serve several result types.
            Func<T> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<object, Func<T>, Func<T>>>(code.Replace("<?>", "<" + typeof(T).GetCSharpCode() + ">")).Invoke(connection, call);
            Func<T> invoke = string.IsNullOrEmpty(code) ? _default : ifTrue;

            return invoke;
        }
        
        public static bool CheckConnection(string connString, Func<string, Action<dynamic>, dynamic> getConnection, Action<dynamic> initConnection) {
            // The connection comes from getConnection, so shared and caller initializers have
            // already run before its CheckConnection script is read.
            dynamic connection = getConnection(connString, initConnection);
            // Without a script the connection counts as reachable.
            Func<dynamic, bool> _default = connectionInner => true;
            string code = ((object) connection).GetDynamicProperty<string>("CheckConnection");
            Func<dynamic, bool> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<dynamic, bool>>(code);
            Func<dynamic, bool> invoke = string.IsNullOrEmpty(code) ? _default : ifTrue;

            Func<bool> invokeProxy = GetInvokeProxy<bool>((object) connection, () => invoke(connection));

            return invokeProxy();
        }

        /// <summary>
        /// The named script maps p1 to a transform over a handler. The default returns each handler
        /// unchanged, so callers can always apply the result over their own handler.
        /// </summary>
        static Func<T, T> GetScriptHandlerRaw<TP1, T>(TP1 p1, string name) {
            Func<TP1, Func<T, T>> _default = connectionInner => rowHandlerDefault => rowHandlerDefault;
            string code = ((object) p1).GetDynamicProperty<string>(name);
            Func<TP1, Func<T, T>> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<TP1, Func<T, T>>>(code);
            Func<TP1, Func<T, T>> invoke = string.IsNullOrEmpty(code) ? _default : ifTrue;

            Func<Func<T, T>> invokeProxy = GetInvokeProxy(p1, () => invoke(p1));

            return invokeProxy();
        }

        static Func<T, T> GetScriptHandlerRaw<TP1, TP2, T>(TP1 p1, TP2 p2, string name) {
            Func<TP1, TP2, Func<T, T>> _default = (connectionInner, p2Inner) => rowHandlerDefault => rowHandlerDefault;
            string code = ((object) p1).GetDynamicProperty<string>(name);
            Func<TP1, TP2, Func<T, T>> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<TP1, TP2, Func<T, T>>>(code);
            // Here the default is chosen only when the property was absent, that is when no script
            // text was returned at all.
            Func<TP1, TP2, Func<T, T>> invoke = ifTrue == null ? _default : ifTrue;

            Func<Func<T, T>> invokeProxy = GetInvokeProxy(p1, () => invoke(p1, p2));

            return invokeProxy();
        }
        
        public static Func<T, T> GetScriptHandler<T>(dynamic connection, string name) {
            return GetScriptHandlerRaw<object, T>(connection, name);
        }

        /// <summary>
        /// p1 becomes the script's second argument, while the connection stays first and is the
        /// object the script name is read from.
        /// </summary>
        public static Func<T, T> GetScriptHandler<T, TP1>(dynamic connection, string name, TP1 p1) {
            return GetScriptHandlerRaw<object, TP1, T>(connection, p1, name);
        }

        public static string GetConnectionString(object connection) {
            return Json.Encode(connection);
        }

        /// <summary>
        /// A null or empty string yields a new empty writable object instead of being decoded.
        /// </summary>
        public static object GetConnection(string connString, Action<dynamic> initConnection) {
            dynamic connection = string.IsNullOrEmpty(connString) ? ObjectAccessor.NewWritable(new {}) : Json.Decode(connString);
            foreach (var v in InitSharedConnectionMap.Values) {
                v(connection);
            }
            // The caller's initializer runs last, so it can override whatever the shared
            // initializers set.
            initConnection(connection);
            return connection;
        }

        public static bool CheckConnection(string connString, Action<dynamic> initConnection) {
            return CheckConnection(connString, GetConnection, initConnection);
        }

        public static IAtomFlowReader FactorFlowReader(dynamic connection, XmlReader xmlReader, string root) {
            // The default wraps the XmlReader directly and ignores root; a FactorFlowReader script
            // receives both in the tuple.
            Func<dynamic, Tuple<XmlReader, string>, IAtomFlowReader> _default = (connectionInner, xmlReaderInner) => new XmlFlowReader(xmlReaderInner.Item1);
            string code = ((object) connection).GetDynamicProperty<string>("FactorFlowReader");
            Func<dynamic, Tuple<XmlReader, string>, IAtomFlowReader> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<dynamic, Tuple<XmlReader, string>, IAtomFlowReader>>(code);
            Func<dynamic, Tuple<XmlReader, string>, IAtomFlowReader> invoke = string.IsNullOrEmpty(code) ? _default : ifTrue;

            return invoke(connection, new Tuple<XmlReader, string>(xmlReader, root));
        }

        public static IAtomFlowReader FactorFlowReader(dynamic connection, JsonTextReader jsonReader, string root) {
            // The default reads the JSON as XML under an element named root.
            Func<dynamic, Tuple<JsonTextReader, string>, IAtomFlowReader> _default = (connectionInner, jsonReaderInner) => new XmlFlowReader(new XmlNodeReader(JsonConvert.DeserializeXmlNode(Newtonsoft.Json.Linq.JToken.ReadFrom(jsonReaderInner.Item1).ToString(), jsonReaderInner.Item2)));
            string code = ((object) connection).GetDynamicProperty<string>("FactorFlowReader");
            Func<dynamic, Tuple<JsonTextReader, string>, IAtomFlowReader> ifTrue = code == null ? null : ScriptConfig.GetRuntimeObj<Func<dynamic, Tuple<JsonTextReader, string>, IAtomFlowReader>>(code);
            Func<dynamic, Tuple<JsonTextReader, string>, IAtomFlowReader> invoke = string.IsNullOrEmpty(code) ? _default : ifTrue;

            return invoke(connection, new Tuple<JsonTextReader, string>(jsonReader, root));
        }

        public static Action<dynamic> FactorInitConnection(ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions) {
            // Created once per call, this dictionary is shared by every connection the returned
            // action initializes that has no GetUserDictionary of its own.
            IDictionary<string, object> defaultUserDictionary = new Dictionary<string, object>();
            return conn => {
                // A Context already on the connection is kept; only a missing one is replaced by a
                // writable object with both members set to null.
                conn.Context = conn.Context ?? ObjectAccessor.NewWritable(new {
                    ThrowIfCancelCSVCompilation = (object) null, GetUserDictionary = (object) null
                });
                
                // If reading the member throws, as a dynamic lookup of a member the Context lacks
                // does, it is assigned null so the ?? defaults below can fill it in.
                try {
                    object probe = conn.Context.ThrowIfCancelCSVCompilation;
                } catch {
                    conn.Context.ThrowIfCancelCSVCompilation = null;
                }
            
                try {
                    object probe = conn.Context.GetUserDictionary;
                } catch {
                    conn.Context.GetUserDictionary = null;
                }
                
                // The default cancellation check throws OperationCanceledException once either
                // token is cancelled, checking input before output and skipping a null
                // ParallelOptions.
                conn.Context.ThrowIfCancelCSVCompilation = conn.Context.ThrowIfCancelCSVCompilation ?? new Action(() => {
                    ParallelOptions[] pos = { inputParallelOptions, outputParallelOptions };
                    IEnumerable<CancellationToken> poses = pos.Where(po => po != null).Select(po => po.CancellationToken).Where(ct => true);
                    foreach (CancellationToken ct in poses) {
                        ct.ThrowIfCancellationRequested();
                    }
                });
                    
 
                conn.Context.GetUserDictionary = conn.Context.GetUserDictionary ?? new Func<IDictionary<string, object>>(() => defaultUserDictionary);
                
                
                conn.GetWriteHandler = conn.GetWriteHandler ?? null;
            };
        }
    }
}
