/*
 * Carries the state of one API call: role flags, the request, any exception and its time, and the
 * HTTP response with its body, header text and content type, plus a free-form data dictionary. The
 * generic subclass adds the parsed result and builds a small tree of contexts. The public
 * constructor makes an endpoint context that owns an OAuth header context and a fallback context.
 * The header context has its own fallback, and a fallback context owns nothing further, which
 * keeps the nesting finite. ResolveAuthHeaderContext returns the header context that matches the
 * caller's role.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using SOLDERA.Common.API.ConfigItem;

namespace SOLDERA.Common.API
{
    public class ExecuteContext
    {
        public bool IsARetryNewAccessToken { get; set; }

        public int RetryNewAccessTokenCount { get; set; }

        public bool IsApiEndPointContext { get; set; }

        public bool IsOAuthHeaderContext { get; set; }

        public bool IsFallbackExeContext { get; set; }

        public bool IsFallbackExeHandled { get; set; }

        public ExecuteRequestBase ExecuteRequest { get; set; }

        public Exception ExecuteException { get; set; }

        public DateTime ExceptionTimeStamp { get; set; }

        public HttpResponseMessage HttpResponseMessage { get; set; }

        public String ResponseBody { get; set; }

        public String ResponseHeader { get; set; }

        public String ResponseContentType { get; set; }

        public Dictionary<String, Object> ContextData { get; set; }

        public ExecuteContext()
        {
            ContextData = new Dictionary<string, object>();
        }
    }

    public class ExecuteContext<T> : ExecuteContext
    {
        private ExecuteContext<OAuthHeaderReader> authHeaderReaderContext;

        public T ValueParsed { get; set; }

        public ExecuteContext<OAuthHeaderReader> AuthHeaderReaderContext { get { return authHeaderReaderContext; } }

        private ExecuteContext<T> fallbackExecuteContext;
        public ExecuteContext<T> FallbackExecuteContext { get { return fallbackExecuteContext; } }

        /// <summary>
        /// Uses an "as" cast, so it returns null when ValueParsed is null or not a TNew rather than
        /// throwing.
        /// </summary>
        public TNew CastValue<TNew>() where TNew : class
        {
            return (Object)ValueParsed as TNew;
        }

        /// <summary>
        /// fallbackContext stops recursion: a fallback is built with true, so it never creates its
        /// own fallback. With endPointContext false it also gets no header context, and asking it
        /// to resolve one throws.
        /// </summary>
        private ExecuteContext(RetryHandling retryHandling, bool endPointContext, bool fallbackContext)
        {
            if (endPointContext)
            {
                IsApiEndPointContext = true;
                ResetAuthHeaderContext(retryHandling);
            }
            if (!fallbackContext)
            {
                fallbackExecuteContext = new ExecuteContext<T>(retryHandling, false, true);
                fallbackExecuteContext.IsFallbackExeContext = true;
            }
        }

        public ExecuteContext(RetryHandling retryHandling) : this(retryHandling, true, false) { }

        /// <summary>
        /// Replaces any earlier header context, discarding its parsed value and state. A negative
        /// retry count becomes 3, and zero or a positive count is copied as given. For example, -1
        /// gives 3 and 2 gives 2.
        /// </summary>
        public void ResetAuthHeaderContext(RetryHandling retryHandling)
        {
            authHeaderReaderContext = new ExecuteContext<OAuthHeaderReader>(retryHandling, false, false);
            authHeaderReaderContext.IsOAuthHeaderContext = true;
            if (retryHandling.RetryNewAccessTokenCount >= 0)
            {
                authHeaderReaderContext.RetryNewAccessTokenCount = retryHandling.RetryNewAccessTokenCount;
            }
            else
            {
                authHeaderReaderContext.RetryNewAccessTokenCount = 3;
            }
        }

        /// <summary>
        /// The endpoint check comes second, so when both flags are set the owned header context
        /// wins over this. A context with neither flag, such as a fallback, throws.
        /// </summary>
        public ExecuteContext<OAuthHeaderReader> ResolveAuthHeaderContext()
        {
            ExecuteContext<OAuthHeaderReader> headerReaderContext = null;
            if (IsOAuthHeaderContext)
            {
                // The cast goes through Object because ExecuteContext<T> cannot be converted
                // directly to ExecuteContext<OAuthHeaderReader>. It fails at run time if the flag
                // is set on a context whose T is not OAuthHeaderReader.
                headerReaderContext = (ExecuteContext<OAuthHeaderReader>)(Object)this;
            }


            if (IsApiEndPointContext)
            {
                headerReaderContext = AuthHeaderReaderContext;
            }
            if (headerReaderContext == null)
            {
                throw new Exception("authHeaderReaderContext is not resolved");
            }
            return headerReaderContext;
        }

    }
}
