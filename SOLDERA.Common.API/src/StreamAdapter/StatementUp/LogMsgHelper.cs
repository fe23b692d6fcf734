/*
 * Suppresses repeated log messages within one context object. It keeps a token for each of the
 * last five distinct messages under tokenKey in the context dictionary. A repeat is passed to the
 * operator as "." instead of the full message.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Xml.XPath;
    public static class LogMsgHelper
    {
        /// <summary>
        /// The context must be an IDictionary&lt;string, object&gt; or an ExpandoObject, and any
        /// other type throws an ArgumentException.
        /// </summary>
        public static void WriteMsg(string msg, Exception ex, int level, Action<string, Exception, int> @operator, object contextContainerObj, string tokenKey = "@LogMsgHelper@WriteMsg@TokenLoged")
        {
            IDictionary<string, object> contextContainer;
            if(contextContainerObj is IDictionary<string, object>) {
                contextContainer = (IDictionary<string, object>)contextContainerObj;
            }
            else if(contextContainerObj is ExpandoObject) {
                contextContainer = ObjectAccessor.GetDictionary((ExpandoObject)contextContainerObj);
            }
            else {
                throw new ArgumentException(string.Format("{0} not expected", contextContainerObj.GetType()));
            }
            int[] logged;
            lock(contextContainer)
            {
                // Creates the window of five zeros the first time a context is seen. The lock
                // keeps concurrent first calls from adding the key twice.
                if(!contextContainer.ContainsKey(tokenKey))
                {
                    const int LOGGED_LEN = 5;
                    contextContainer.Add(tokenKey, new int[LOGGED_LEN]);
                }
                logged = (int[])contextContainer[tokenKey];
            }
            // Hash collisions, including a token of 0 matching the zero-filled initial array, can
            // collapse unrelated messages.
            var token = unchecked((msg.GetHashCode() + (ex == null ? 0 : ex.GetHashCode())) * 31 + level);
            if(logged.Any(t => t == token))
            {
                // A repeat emits "." with no exception at the same level.
                @operator(".", null, level);
            }
            else
            {
                @operator(msg, ex, level);
                // Drops the oldest token and appends the new one, so {0,0,0,0,0} becomes
                // {0,0,0,0,t}.
                contextContainer[tokenKey] = logged.Skip(1).Concat(new int[] { token }).ToArray();
            }
        }
    }
}
