/*
 * Bundles what is needed to send one HTTP request: the OAuth request, headers, method, payload and
 * an optional redirect target.
 */
using System;

namespace SOLDERA.Common.API
{
    public class ExecuteRequestBase
    {
        public OAuthRequest OAuthRequest { get; set; }

        public HttpRequestHeader HttpRequestHeader { get; set; }

        public System.Net.Http.HttpMethod HttpMethod { get; set; }

        public Object SendData { get; set; }

        public string RedirectUri { get; set; }
       

        /// <summary>
        /// A non-empty RedirectUri wins. Otherwise this reads OAuthRequest.ActionPath, which throws
        /// NullReferenceException if OAuthRequest is unset.
        /// </summary>
        public String ActionPath
        {
            get
            {
                if (!String.IsNullOrEmpty(this.RedirectUri)) return this.RedirectUri;
                return this.OAuthRequest.ActionPath;
            }
        }

        public virtual object GetAdditionHeader()
        {
            // Base version returns a new empty object; subclasses override it.
            return new object();
        }
    }
}
