/*
 * Defines an exception that carries retry state, plus a static helper that searches an exception's
 * stack for one. When the match's context object is an ExecuteRequestBase, the helper replaces the
 * caller's request URI with that request's redirect URI.
 */
using System;

namespace SOLDERA.Common.API
{
    public class RetryStateException : Exception
    {
        public static void RedirectUri(Exception ex, ref string requestUri)
        {
            RetryStateException re = null;

            // The predicate stores the matched exception in re for the checks below. If no match
            // is found, or the context is another type, requestUri is left unchanged.
            if (UserException.AnyInStack(i =>
            {
                if (i is RetryStateException)
                {
                    re = (RetryStateException)i;
                    return true;
                }

                return false;
            }, ex) && re.ContextObject != null && re.ContextObject is ExecuteRequestBase)
            {
                requestUri = ((ExecuteRequestBase)re.ContextObject).RedirectUri;
            }
        }

        public object ActionResponse { get; set; }
        public object ContextObject { get; set; }
        public ConfigItem.RetryHandling RetryHandling { get; set; }

        public RetryStateException(string message) : base(message) { }
        public RetryStateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
