/*
 * Wraps an HttpResponseMessage, exposing its status code and reason phrase and reading the whole
 * body into a string when it is constructed.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace SOLDERA.Common.API
{
    public class SecureHttpResponseMessage
    {
        private HttpResponseMessage httpResponseMessage;
        public HttpStatusCode StatusCode
        {
            get
            {
                return httpResponseMessage.StatusCode;
            }
        }
        public string ReasonPhrase
        {
            get
            {
                return httpResponseMessage.ReasonPhrase;
            }
        }

        /// <summary>
        /// JsonIgnore keeps the body out of JSON serialization, so serializing this object yields
        /// only the status code and reason phrase.
        /// </summary>
        [JsonIgnoreAttribute]
        public string ResponseBody { get; set; }

        public SecureHttpResponseMessage(HttpResponseMessage httpResponseMessage)
        {
            this.httpResponseMessage = httpResponseMessage;
            // .Result blocks until the content is read, and a read failure surfaces wrapped in an
            // AggregateException.
            ResponseBody = httpResponseMessage.Content.ReadAsStringAsync().Result;
        }
    }
}
