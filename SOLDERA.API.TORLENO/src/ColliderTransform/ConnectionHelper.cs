/*
 * Builds a dynamic connection object, decoded from JSON, and lets that object replace default
 * behaviour through script strings stored in its properties. Each hook (InvokeProxy,
 * CheckConnection, FactorFlowReader and named handlers) reads a string property, compiles it with
 * ScriptConfig.GetRuntimeObj when it is present, and otherwise uses a built-in default.
 * GetConnection decodes the JSON, runs the actions in InitSharedConnectionMap and then the
 * caller's own init action. FactorInitConnection produces one such init action, which fills
 * Context with a cancellation check and a user-dictionary accessor.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Helpers;
using System.Xml;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// Returns uri itself when it names an existing directory, otherwise the Uri property of
        /// uri read as JSON when that names an existing directory, and null when neither holds.
        /// </summary>
        public static string AsLocalIOUri(string uri)
        {
            string text = null;
            // text starts null, so this first check always runs; the second runs only if the first
            // found nothing.
            if (string.IsNullOrEmpty(text))
            {
                // 1: check whether it's directory and exists
                try
                {
                    if (System.IO.Directory.Exists(
                        uri
                        )
                        )
                    {
                        text = uri;
                    }
                }
                catch { }
            }
            if (string.IsNullOrEmpty(text))
            {
                // 2: check whether it's json config that has "Uri", and valid as such
                try
                {
                    // Text that is not JSON, or a JSON object whose Uri does not name an existing
                    // directory, either throws into the empty catch or fails the Exists test, so
                    // text stays null.
                    dynamic connection =
                        System.Web.Helpers.Json.Decode(
                            uri
                        );
                    if (System.IO.Directory.Exists(
                        (string)connection.Uri
                        )
                        )
                    {
                        text = (string)connection.Uri;
                    }

                }
                catch { }
            }
            return text;


        }

        /// <summary>
        /// An InvokeProxy script is a template: each "&lt;?&gt;" is replaced by the C# name of T
        /// before it is compiled. It is then invoked at once with the connection and call, so it
        /// returns a Func&lt;T&gt; that may wrap the call. With no script, call is returned
        /// unchanged.
        /// </summary>
        public static Func<T> GetInvokeProxy<T>(object connection, Func<T> call)
        {
            Func<T> call_Default = call;

            var chk =
                    ObjectAccessor.GetDynamicProperty<string>(connection, "InvokeProxy");
            var chk_ = chk == null ? null : ScriptConfig.GetRuntimeObj<Func<object, Func<T>, Func<T>>>(chk.Replace("<?>", "<" + DynamicExpression.GetCSharpCode(typeof(T)) + ">"))(connection, call);
            var chk_c =
                string.IsNullOrEmpty(chk) ?
                call_Default : chk_;
            return chk_c;
        }

        public static bool CheckConnection(string connString, Func<string, Action<object>, object> getConnection, Action<object> initConnection)
        {
            var connection = getConnection(connString, initConnection);
            // The default check accepts any connection.
            Func<object, bool> call = (connectionInner) =>
            {
                return true;
            };
            var chk =
                    ObjectAccessor.GetDynamicProperty<string>(connection, "CheckConnection");
            var chk_ = chk == null ? null : ScriptConfig.GetRuntimeObj<Func<object, bool>>(chk);
            var chk_c =
                string.IsNullOrEmpty(chk) ?
                call : chk_;
            // The check runs through GetInvokeProxy, so an InvokeProxy script on the same
            // connection can surround it.
            var invoke = GetInvokeProxy(connection, () =>
            {
                return chk_c(connection);
            });
            return invoke();
        }

        /// <summary>
        /// Resolves a handler factory stored under name on p1. The default factory yields the
        /// identity handler, so a missing script leaves each value as it is. Building the handler
        /// goes through GetInvokeProxy; applying the returned handler does not.
        /// </summary>
        public static Func<T, T> GetScriptHandlerRaw<TP1, T>(TP1 p1, string name)
        {
            Func<TP1, Func<T, T>> call = (TP1 connectionInner) => (T rowHandlerDefault) => rowHandlerDefault;
            var chk =
                    ObjectAccessor.GetDynamicProperty<string>(p1, name);
            var chk_ = chk == null ? null : ScriptConfig.GetRuntimeObj<Func<TP1, Func<T, T>>>(chk);
            var chk_c =
                string.IsNullOrEmpty(chk) ?
                    call : chk_;
            var invoke = GetInvokeProxy(p1, () => chk_c(p1));
            return invoke();
        }

        public static Func<T, T> GetScriptHandlerRaw<TP1, TP2, T>(TP1 p1, TP2 p2, string name)
        {
            // Here p2 is passed to the script as well, but the property is still read from p1
            // only.
            Func<TP1, TP2, Func<T, T>> call = (TP1 connectionInner, TP2 p2Inner) => (T rowHandlerDefault) => rowHandlerDefault;
            var chk =
                    ObjectAccessor.GetDynamicProperty<string>(p1, name);
            var chk_ = chk == null ? null : ScriptConfig.GetRuntimeObj<Func<TP1, TP2, Func<T, T>>>(chk);
            // Unlike the one-argument overload, this falls back on chk_ being null rather than chk
            // being empty.
            var chk_c =
                chk_ == null ? call : chk_;
            var invoke = GetInvokeProxy(p1, () => chk_c(p1, p2));
            return invoke();
        }

        public static Func<T, T> GetScriptHandler<T>(object connection, string name)
        {
            var invoke = GetScriptHandlerRaw<object, T>(connection, name);
            return invoke;
        }

        /// <summary>
        /// Reorders the arguments: p1 becomes the second value passed to the script.
        /// </summary>
        public static Func<T, T> GetScriptHandler<T, TP1>(object connection, string name, TP1 p1)
        {
            var invoke = GetScriptHandlerRaw<object, TP1, T>(connection, p1, name);
            return invoke;
        }

        /// <summary>
        /// Produces the JSON text that GetConnection decodes again.
        /// </summary>
        public static string GetConnectionString(object connection)
        {
            var connString = System.Web.Helpers.Json.Encode(connection);
            return connString;
        }
        /// <summary>
        /// Process-wide initializers applied to every connection built by GetConnection. Only the
        /// values are used, in the dictionary's enumeration order.
        /// </summary>
        public static readonly IDictionary<string, Action<object>> InitSharedConnectionMap
            = new Dictionary<string, Action<object>>();

        public static object GetConnection(string connString, Action<object> initConnection)
        {
            object connection;
            // A null or empty string still yields a writable object, so the init actions always
            // have a non-null target to assign to.
            if (string.IsNullOrEmpty(connString))
            {
                connection = ObjectAccessor.NewWritable(new
                {
                    // non-null placeholder
                });
            }
            else
            {
                connection = Json.Decode(connString);
            }
            foreach (var e in InitSharedConnectionMap.Values)
            {
                e(connection);
            }
            // The caller's initializer runs after the shared ones and can overwrite what they set.
            // It must not be null, because it is invoked without a check.
            initConnection(connection);
            return connection;
        }

        public static bool CheckConnection(string connString, Action<object> initConnection)
        {
            return CheckConnection(connString, GetConnection, initConnection);
        }


        public static IAtomFlowReader FactorFlowReader(object connection, System.Xml.XmlReader xmlReader, string root)
        {
            // The default ignores both the connection and root and wraps only the XmlReader. The
            // first lambda parameter receives the connection, and the tuple carries the reader and
            // root for a script that needs them.
            Func<object, Tuple<XmlReader, string>, IAtomFlowReader> call = (dynamic xmlReaderInner, Tuple<XmlReader, string> connectionInner) =>
                new XmlFlowReader(connectionInner.Item1);
            var chk =
                    ObjectAccessor.GetDynamicProperty<string>(connection, "FactorFlowReader");
            var chk_ = chk == null ? null : ScriptConfig.GetRuntimeObj<Func<object, Tuple<XmlReader, string>, IAtomFlowReader>>(chk);
            var chk_c =
                string.IsNullOrEmpty(chk) ?
                call : chk_;
            return chk_c(connection, new Tuple<XmlReader, string>(xmlReader, root));

        }

        /// <summary>
        /// The dictionary is created once per call to this factory, so every connection initialised
        /// by the returned action shares it.
        /// </summary>
        public static Action<object> FactorInitConnection(ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions)
        {
            var defaultUserDictionary = new Dictionary<string, object>();
            Action<dynamic> initConnection = conn =>
            {
                // A missing Context is created with both members present and null.
                conn.Context =
                    conn.Context ?? ObjectAccessor.NewWritable(new
                            {
                                ThrowIfCancelCSVCompilation = (object)null,
                                GetUserDictionary = (object)null
                            }
                        
                        )
                        ;

                // Reading a member that an existing Context (for example one decoded from JSON)
                // does not have throws, and the catch adds it as null, so the ?? reads below do
                // not fail.
                try
                {
                    var existing = conn.Context.ThrowIfCancelCSVCompilation;
                }
                catch
                {
                    conn.Context.ThrowIfCancelCSVCompilation = null;
                }
                try
                {
                    var existing = conn.Context.GetUserDictionary;
                }
                catch
                {
                    conn.Context.GetUserDictionary = null;
                }
                // An existing callback is kept; only a null one is replaced with the default.
                conn.Context.ThrowIfCancelCSVCompilation
                    = conn.Context.ThrowIfCancelCSVCompilation
                    ?? new Action(() =>
                        {
                            // Checks the tokens of both options, skipping a null option, and
                            // throws OperationCanceledException at the first cancelled token,
                            // input before output.
                            var cancellationTokenStack = new ParallelOptions[] { inputParallelOptions, outputParallelOptions };
                            var cancellationToken =
                                        cancellationTokenStack
                                        .Where(po => po != null)
                                        .Select(po => po.CancellationToken)
                                        .Where(ct => true);
                            foreach (var ct in cancellationToken)
                            {
                                ct.ThrowIfCancellationRequested();
                            }
                        }
                    );
                conn.Context.GetUserDictionary
                    = conn.Context.GetUserDictionary
                    ?? new Func<IDictionary<string, object>>(() =>
                        {
                            return defaultUserDictionary;
                        }
                    );
                conn.GetWriteHandler
                    = conn.GetWriteHandler
                    ?? null
                    ;
            };
            return initConnection;
        }
    }
}
