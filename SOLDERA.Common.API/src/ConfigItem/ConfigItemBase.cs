/*
 * Defines a ranked scale of data scopes and the session-handler contract: attach with an HTTP
 * client factory and a log source, log in or out, and parse a response into a typed result.
 */
using System;
using System.Net.Http;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;

namespace SOLDERA.Common.API.ConfigItem
{
    //数据范围级别，由大到小
    public enum DataScopeLevel
    {
        /// <summary>
        /// Larger numbers mean wider scopes.
        /// </summary>
        TableBundles=6,
        Table= 5, 
        PageNavigation= 4, 
        Page= 3, 
        Row= 2, 
        Value= 1, 
        None= 0, 
    }

    public interface ISessionHandler
    {
        void Attach(OAuthRequest sessionRequest, ConfigBase config, Func<string, ConfigBase, Tuple<HttpClient, HttpClientHandler>> FactorHttpClient, Func<SOLDERALog.IBDNALog> log);
        bool ParseResponse(ExecuteRequestBase executeRequest, ExecuteContext context, Type type, string contentType, ConfigBase config, out object result);
        void Login(OAuthRequest sessionRequest, ConfigBase config);
        void Logout(OAuthRequest sessionRequest, ConfigBase config);
    }
}
