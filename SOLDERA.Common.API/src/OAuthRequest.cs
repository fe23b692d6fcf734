using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// 请求式对象
    /// </summary>
    public class OAuthRequest
    {
        /// <summary>
        /// 从 url 末尾取出请求的 action 名称
        /// </summary>
        /// <param name="actionPath">url 请求路径</param>
        /// <returns></returns>
        public static string GetActionName(string actionPath)
        {
            // Only the part after the last slash is returned, so "api/v1/orders" gives "orders"
            // and a path ending in "/" gives an empty string; a path with no slash comes back
            // unchanged.
            int index = actionPath.LastIndexOf("/");
            if (index < 0)
            {
                return actionPath;
            }
            return actionPath.Substring(index + "/".Length);
        }

        /// <summary>
        /// 生成请求 Url, baseUrl 和 actionPath 中分隔符有则去掉，以保证 '/' 正确
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="actionPath"></param>
        /// <returns></returns>
        public static string GetRequestUrl(string baseUrl, string actionPath)
        {
            // A null or empty action path means the base url itself is the request url, with no
            // trailing slash added.
            if (string.IsNullOrEmpty(actionPath))
            {
                return baseUrl;
            }
            string requestUrl = string.Concat(baseUrl.TrimEnd('/'), '/', actionPath.TrimStart('/'));
            return requestUrl;
        }

        /// <summary>
        /// 请求的 主url 不包括 ? 的 query string
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// 当前要执行的 action 。 与 BaseUrl 相结合成一个 完整的 请求 url
        /// </summary>
        public string ActionPath { get; set; }

        /// <summary>
        /// 请求的完整 url
        /// </summary>
        public string RequestUrl { get { return GetRequestUrl(BaseUrl, ActionPath); } }

        /// <summary>
        /// 生成一个新的实例，共享 BaseUrl ， 但使用不同的 ActionPath
        /// </summary>
        /// <param name="actionPath"></param>
        /// <returns></returns>
        public OAuthRequest NewAction(string actionPath)
        {
            // The copy shares only BaseUrl; later changes to this instance's ActionPath do not
            // affect the new one.
            return new OAuthRequest() { BaseUrl = BaseUrl, ActionPath = actionPath };
        }

        public OAuthRequest() { }

    }

    public abstract class OAuthHeaderReader
    {
        /// <summary>
        /// 缓存 auth response 内容,可以有读取失败机制
        /// </summary>
        public abstract string ResponseCommandLine { get; set; }

        /// <summary>
        /// 记录 ResponseCommandLine 的最后赋值时间
        /// </summary>
        public abstract DateTime TokenLastRetreiveTime { get; set; }

        /// <summary>
        /// ResponseCommandLine 的兼容访问器
        /// </summary>
        public string _RESERVED_01_SECRET
        {
            // This accessor reads and writes the same storage as ResponseCommandLine, so clearing
            // either one clears the token for both.
            get { return this.ResponseCommandLine; }
            set { this.ResponseCommandLine = value; }
        }
    }

}
