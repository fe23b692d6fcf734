/*
 * Base REST client that sends each request through an OAuthClientBase supplied by a subclass; the
 * base property throws NotSupportedException. Execute calls SendRequest, which hands the request
 * to OAuthClientBase.Execute and returns the value parsed into the context. On failure, an
 * AccessTokenException anywhere in the exception chain leads to a token refresh and a re-run of
 * Execute. Any other failure gives the subclass's fallback handler a chance to supply the
 * response. If nothing recovers, the caller gets an ExecuteException that carries the context.
 */
using System.Net.Http;
using SOLDERALog;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace SOLDERA.Common.API
{
    public class RESTAppClientBase
    {
        protected virtual OAuthClientBase OAuthClientBase { get { throw new NotSupportedException(); } }
        public OAuthRequest OAuthRequest { get; set; }
        private ConfigBase config;
        private readonly Func<IBDNALog> log;

        public RESTAppClientBase(string baseUrl, ConfigBase config, Func<IBDNALog> log)
        {
            this.config = config;
            // The log factory is invoked once; the stored delegate always returns this prefixed
            // wrapper.
            var _log = new APILog(log()) { PrintLogName = "[RESTClient] " };
            this.log = () => _log;
            // Only BaseUrl is set here, so RequestUrl equals the base URL until an action path is
            // given.
            this.OAuthRequest = new OAuthRequest() { BaseUrl = baseUrl };
        }

        /// <summary>
        /// The context is passed by ref so that a context created here is visible to the caller
        /// after the call, including its error state.
        /// </summary>
        protected T Execute<T>(ExecuteRequestBase executeRequest, ref ExecuteContext<T> context, ConfigBase config)
        {
            config = config ?? this.config;
            // A fresh context takes its retry settings from whichever config won above, the
            // argument or the instance's own.
            context = context ?? new ExecuteContext<T>(config.RetryHandling);
            try 
            {
                return SendRequest(executeRequest, context, config);
            } 
            catch(Exception ex)
            {
                log().Error("[Execute] execute error.", ex);

                AccessTokenException atEx = null;
                // AnyInStack is given the caught exception and a predicate; a token error found
                // through it takes precedence over the fallback path.
                if (UserException.AnyInStack(i =>
                {
                    if (i is AccessTokenException)
                    {
                        atEx = (AccessTokenException)i;
                        return true;
                    }
                    return false;
                }, ex))
                {
                    // HandleAuthorizationResponse reads this stored exception to decide between
                    // retrying and rethrowing.
                    context.ExecuteException = ex;
                    return HandleAuthorizationResponse(executeRequest, context, config);
                }      

                Exception fallbackExecuteex = null;
                try
                {
                    var fallbackContext = context.FallbackExecuteContext;
                    fallbackContext.ExecuteException = ex;
                    fallbackContext.ExecuteRequest = executeRequest;
                    // The fallback context carries the original error and request; a handler
                    // signals that it produced a response by setting IsFallbackExeHandled.
                    OAuthClientBase.GetFallbackResponse<T>(context.FallbackExecuteContext, config);
                    if (context.FallbackExecuteContext.IsFallbackExeHandled)
                    {
                        log().Warn("[Execute] request redirected. \r\n" + Log.SecureMessage(context.ExecuteRequest));
                        context.ResponseContentType = context.FallbackExecuteContext.ResponseContentType;
                        context.ResponseBody = context.FallbackExecuteContext.ResponseBody;
                        // When the fallback supplies only a raw body, it is parsed through the
                        // normal body handler; a pre-parsed value is used as is.
                        if (context.FallbackExecuteContext.ValueParsed == null)
                        {
                            OAuthClientBase.HandleResponseBody(executeRequest, context, config);
                        }
                        else
                        {
                            context.ValueParsed = context.FallbackExecuteContext.ValueParsed;
                        }

                        // The redirected result passes through the same HandleResponse hook as a
                        // direct success.
                        return HandleResponse(executeRequest, context, config);
                    }
                }
                catch (Exception fex)
                {
                    log().Error("[Execute] fallback handling error.", fex);
                    fallbackExecuteex = fex;
                }

                // Without a fallback error, only the original failure is wrapped; otherwise both
                // are wrapped together in an AggregateException.
                if (fallbackExecuteex == null)
                {
                    throw new ExecuteException("api request execute in errors", context, ex);
                }
                throw new ExecuteException("api request execute in errors",
                    context, new AggregateException(new Exception[] { ex, fallbackExecuteex }.Where(i => i != null).ToArray()));
            }
        }

        /// <summary>
        /// 发送请求
        /// 1. http get api 涉及 authorization 处理
        /// 2. http get other file
        /// 3. http post api
        /// </summary>
        /// <param name="executeRequest"></param>
        /// <returns></returns>
        protected virtual T SendRequest<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
        {
            // Recorded on the context so that later steps, such as the fallback log line, can
            // reach the request.
            context.ExecuteRequest = executeRequest;
            OAuthClientBase.Execute<T>(executeRequest, context, config);
            return HandleResponse(executeRequest, context, config);
        }

        /// <summary>
        /// Subclasses can override this to post-process the result; the base returns the parsed
        /// value unchanged, which may be null.
        /// </summary>
        protected virtual T HandleResponse<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
        {
            return context.ValueParsed;
        }

        protected T HandleAuthorizationResponse<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
        {
            // With no recorded error there is nothing to retry, and the parsed value is returned
            // directly.
            if (context.ExecuteException == null)
                return context.ValueParsed;

            if (context.AuthHeaderReaderContext.RetryNewAccessTokenCount > 0)
            {
                // cache 中的 access token 不可用，重新生成并使用新的 token, 如果开始使用新的token，就 retry new access token 不可再 retry new access token
                log().Debug(
                    "[Authorization] reset authorization cache, retreive a new one and try again after " +
                    config.RetryHandling.RetryTimeSpan, context.ExecuteException);
                // Clearing the cached auth response means the next attempt obtains a new token
                // instead of reusing the rejected one.
                OAuthClientBase.OAuthHeaderReader.ResponseCommandLine = null;
                Thread.Sleep(config.RetryHandling.RetryTimeSpan);
                // The count is read before ResetAuthHeaderContext and written back minus one, so
                // each retry uses up one from the budget. For example, a count of 1 allows one
                // retry; a second token failure then reaches the rethrow branch with a count of 0.
                var count = context.AuthHeaderReaderContext.RetryNewAccessTokenCount;
                context.ResetAuthHeaderContext(config.RetryHandling);
                context.AuthHeaderReaderContext.RetryNewAccessTokenCount = count - 1;
                context.AuthHeaderReaderContext.IsARetryNewAccessToken = true;
                // Re-entering Execute means the retried attempt gets the same token and fallback
                // handling as the first one.
                return Execute<T>(executeRequest, ref context, config);
            }
            else
            {
                // The flag set on retry decides which message is logged, telling a failed fresh
                // token from a failed original one.
                if (context.AuthHeaderReaderContext.IsARetryNewAccessToken)
                {
                    log().Error("[Authorization] the new authorization token is not working.", context.ExecuteException);
                }
                else
                {
                    log().Error("[Authorization] requested authorization token is not working.", context.ExecuteException);
                }
                throw context.ExecuteException;
            }

        }


    }
}
