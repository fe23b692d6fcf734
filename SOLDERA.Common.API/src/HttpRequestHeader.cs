/*
 * Carries the content type strings for the request body and the Accept header.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace SOLDERA.Common.API
{
    public class HttpRequestHeader
    {
        public string SendContentType { get; set; }
        public string AcceptContentType { get; set; }

    }
}
