/*
 * Sends HTTP requests to a service that needs an OAuth bearer token, and gets a new token first
 * when none is held, when the held one has expired, or when always-refresh is configured. Execute
 * calls SyncRequestHeader, which may call RefreshAccessToken; that method posts the current
 * OAuthHeaderReader as a form to the token endpoint through the same SendRequest and
 * HandleResponseBody path that ordinary requests use. Execute then builds the message from the
 * request body, session custom headers, per-request headers and the token header, and sends it
 * synchronously. The OAuthHeaderReader's ResponseCommandLine and TokenLastRetreiveTime are the
 * state shared between calls. Failed token queries can be redirected to alternative actions looked
 * up by action path, and every call builds a new HttpClient with its own handler and cookie
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using SOLDERALog;
using HtmlAgilityPack;
using Newtonsoft.Json;
using SOLDERA.Common.API.ConfigItem;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;

namespace SOLDERA.Common.API
{
	public partial class OAuthClientBase
	{
		/// <summary>
		/// GetFallbackResponse invokes an alternative action. If it returns an
		/// ExecuteContext&lt;T&gt;, that context's content type, body and parsed value are copied.
		/// Any other return value is cast straight to T.
		/// </summary>
		public delegate object AlternativeAction(ExecuteContext context, ConfigBase config);

		ConfigBase config;
		/// <summary>
		/// Set once in the constructor to a lambda that always returns the same APILog, so every
		/// log line gets the "[NetClient] " prefix.
		/// </summary>
		Func<IBDNALog> log;

		/// <summary>
		/// GetFallbackResponse checks this dictionary only after the config FlowConfig handlers and
		/// the per-call dictionary have not matched.
		/// </summary>
		public Dictionary<string, AlternativeAction> AltsByActionPath { get; set; }

		/// <summary>
		/// Copies each session CustomConfigs entry whose key starts with the header prefix
		/// (case-insensitive) into the request. The prefix is removed to form the header name, so
		/// the key prefix + "User-Agent" adds a "User-Agent" header.
		/// </summary>
		public static void AttachRequestHeaders(SessionConfig sessionConfig, HttpRequestMessage httpRequestMessage)
		{
			var sessionRequestCustomConfigs = sessionConfig.CustomConfigs;

			foreach (var requestHeaderCustomConfigKeyForLoginRequest in (from i in sessionRequestCustomConfigs.Keys where i.StartsWith(ConfigBase.CUSTOM_SessionHttpRequest_HttpRequestMessageHEADER, StringComparison.OrdinalIgnoreCase) select i))
			{
				string requestHeaderKeyForLoginRequest = requestHeaderCustomConfigKeyForLoginRequest.Substring(ConfigBase.CUSTOM_SessionHttpRequest_HttpRequestMessageHEADER.Length);
				httpRequestMessage.Headers.Add(requestHeaderKeyForLoginRequest, sessionRequestCustomConfigs[requestHeaderCustomConfigKeyForLoginRequest]);
			}

			// Content headers need a body to attach to. Execute builds GET requests with null
			// content, so content-header keys are ignored for GET.
			if (httpRequestMessage.Content != null)
			{
				foreach (var requestHeaderCustomConfigKeyForLoginRequest in (from i in sessionRequestCustomConfigs.Keys where i.StartsWith(ConfigBase.CUSTOM_SessionHttpRequest_HttpRequestMessageContentHEADER, StringComparison.OrdinalIgnoreCase) select i))
				{
					string requestHeaderKeyForLoginRequest = requestHeaderCustomConfigKeyForLoginRequest.Substring(ConfigBase.CUSTOM_SessionHttpRequest_HttpRequestMessageContentHEADER.Length);
					httpRequestMessage.Content.Headers.Add(requestHeaderKeyForLoginRequest, sessionRequestCustomConfigs[requestHeaderCustomConfigKeyForLoginRequest]);
				}
			}
		}

		/// <summary>
		/// The log is wrapped once for this client. Session handlers are attached in configuration
		/// order and receive the tuple FactorHttpClient as their client factory, together with the
		/// unwrapped log function.
		/// </summary>
		public OAuthClientBase(ConfigBase config, Func<IBDNALog> log, OAuthRequest sessionRequest)
		{
			this.config = config;
			var log2 = new APILog(log()) { PrintLogName = "[NetClient] " };
			this.log = () => log2;
			foreach (var sessionHandler in config.SessionConfig.SessionHandlers)
			{
				sessionHandler.Attach(sessionRequest, config, FactorHttpClient, log);
			}
		}

		/// <summary>
		/// Calls Login on each session handler in configuration order, using the config passed in.
		/// </summary>
		public void LoginSessions(ConfigBase config, OAuthRequest sessionRequest)
		{
			foreach (var sessionHandler in config.SessionConfig.SessionHandlers)
			{
				sessionHandler.Login(sessionRequest, config);
			}
		}

		/// <summary>
		/// Calls Logout on each session handler in configuration order, mirroring LoginSessions.
		/// </summary>
		public void LogoutSessions(ConfigBase config, OAuthRequest sessionRequest)
		{
			foreach (var sessionHandler in config.SessionConfig.SessionHandlers)
			{
				sessionHandler.Logout(sessionRequest, config);
			}
		}

		/// <summary>
		/// The caller owns the returned pair. The client is built with disposeHandler true, so
		/// disposing the HttpClient also disposes the handler.
		/// </summary>
		protected Tuple<HttpClient, HttpClientHandler> FactorHttpClient(string baseUrl, ConfigBase config)
		{
			HttpClientHandler httpClientHandler;
			var httpClient = FactorHttpClient(baseUrl, out httpClientHandler, config);
			return new Tuple<HttpClient, HttpClientHandler>(httpClient, httpClientHandler);
		}

        /// <summary>
        /// Passes no per-call alternatives, so only the config handlers and AltsByActionPath are
        /// consulted.
        /// </summary>
        public virtual T GetFallbackResponse<T>(ExecuteContext<T> fallbackExecuteContext, ConfigBase config)
        {
            return GetFallbackResponse<T>(null, fallbackExecuteContext, config);
        }

		protected T Execute<T>(ExecuteRequestBase executeRequest, OAuthHeaderReader newHeader, Dictionary<string, AlternativeAction> newAltsByActionPath, ExecuteContext<T> context, ConfigBase config)
		{
			var sessionConfig = config.SessionConfig;

			// Clearing ResponseCommandLine makes SyncRequestHeader see no token, so a new one is
			// queried before every request.
			if (sessionConfig.OAuthClient_AlwaysRefreshAccessToken)
			{
				log().Debug("[Request] start retreive access token before every request.");
				this.OAuthHeaderReader.ResponseCommandLine = null;
			}

			// This must run before the message is built, because the auth headers added further
			// down are read from the OAuthHeaderReader that a refresh updates.
			SyncRequestHeader(executeRequest, context.AuthHeaderReaderContext, newHeader, newAltsByActionPath, config);

			var requestUrl = executeRequest.OAuthRequest.RequestUrl;
			// A non-empty RedirectUri replaces the OAuthRequest URL as the target.
			if (!string.IsNullOrEmpty(executeRequest.RedirectUri))
			{
				requestUrl = executeRequest.RedirectUri;
			}

			log().Debug("[Request] requesting: " + Log.SecureMessage(executeRequest)); //default redacted, unless disable it. 

			// A new client is created for each call and disposed at the end of the using block, so
			// SendRequest must read the response before returning.
			using (var client = FactorHttpClient(executeRequest.OAuthRequest.BaseUrl, config).Item1)
			{
				var httpRequestMessage = new HttpRequestMessage();
				httpRequestMessage.Method = executeRequest.HttpMethod;
				httpRequestMessage.RequestUri = new Uri(requestUrl);
				// The body is chosen in this order: GET gets no body; a Stream becomes
				// StreamContent; a string becomes StringContent; with a JSON send type the object
				// is serialized; with a form send type the object is serialized to JSON and read
				// back into a string dictionary, so its properties become form fields. Anything
				// else yields null.
				httpRequestMessage.Content = (executeRequest.HttpMethod == HttpMethod.Get) ? null :
					((executeRequest.SendData is System.IO.Stream) ? (HttpContent)new StreamContent((System.IO.Stream)executeRequest.SendData) :
					((executeRequest.SendData is string ? (HttpContent)new StringContent((string)executeRequest.SendData) :
						(executeRequest.HttpRequestHeader.SendContentType) == ("application/json") ? (HttpContent)new StringContent(JsonConvert.SerializeObject(executeRequest.SendData)) :
						(executeRequest.HttpRequestHeader.SendContentType) == ("application/x-www-form-urlencoded") ? (HttpContent)new FormUrlEncodedContent(JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(executeRequest.SendData))) :
						default(HttpContent))));
				// A null body on a non-GET request means the send content type matched none of the
				// cases above.
				if (httpRequestMessage.Content == null && executeRequest.HttpMethod != HttpMethod.Get)
                {
                    throw new NotSupportedException("SendContentType is not supported. " + executeRequest.HttpRequestHeader.SendContentType);
                }

				// TryParseAdd skips a value it cannot parse instead of throwing.
				httpRequestMessage.Headers.Accept.TryParseAdd(executeRequest.HttpRequestHeader.AcceptContentType); //to stop accept application/json;charset=UTF-8

				AttachRequestHeaders(sessionConfig, httpRequestMessage);

				// This runs after AttachRequestHeaders, so the request's SendContentType replaces
				// any session Content-Type as well as the text/plain default that StringContent
				// sets.
				if (httpRequestMessage.Content != null)
				{
					httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(executeRequest.HttpRequestHeader.SendContentType);
				}

				// The object from GetAdditionHeader is round-tripped through JSON into a string
				// dictionary. Entries with null values are skipped.
				var requestHeaderForMethod = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(executeRequest.GetAdditionHeader()));

				foreach (var requestHeaderKey in (from i in requestHeaderForMethod where i.Value != null select i.Key))
				{
					httpRequestMessage.Headers.Add(requestHeaderKey, requestHeaderForMethod[requestHeaderKey]);
				}

				// Auth headers are added only when a token response is held and it is not
				// ConfigBase.CONTEXT_INPUT.
				if (!string.IsNullOrEmpty(this.OAuthHeaderReader.ResponseCommandLine) && this.OAuthHeaderReader.ResponseCommandLine != ConfigBase.CONTEXT_INPUT) //in mind of auth context
				{
					// The reader is serialized and read back as an OAuthHeaderWriter, which keeps
					// only _RESERVED_01_SECRET. Serializing that writer again yields an
					// Authorization entry of "Bearer " plus the secret.
					var requestHeaderCommningFromAuth = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<OAuthHeaderWriter>(JsonConvert.SerializeObject(this.OAuthHeaderReader))));
					// Keys starting with ConfigBase.CONTEXT_RESERVED_ and entries with null values
					// are not sent as headers.
					foreach (var requestHeaderKey in (from i in requestHeaderCommningFromAuth where !i.Key.StartsWith(ConfigBase.CONTEXT_RESERVED_) && i.Value != null select i.Key))
					{
						httpRequestMessage.Headers.Add(requestHeaderKey, requestHeaderCommningFromAuth[requestHeaderKey]);
					}
				}

				return SendRequest<T>(executeRequest, client, httpRequestMessage, context, config);
			}
		}

		/// <summary>
		/// Sends synchronously and stores the response in the context. For a non-success status it
		/// fills the auth header context, runs the CheckOAuthResponseHeader hook and throws. Every
		/// send-time exception, including that one, is wrapped with the request URI. Parsing runs
		/// outside the try, so parse errors are not wrapped.
		/// </summary>
		T SendRequest<T>(ExecuteRequestBase executeRequest, HttpClient client, HttpRequestMessage httpRequestMessage, ExecuteContext<T> context, ConfigBase config)
        {
            var log_fatal_prefix = "[HttpClient] ";
            var log_front_prefix = "";

			var queryKey = "";
			//elemental rule: any CONTEXT_ not in context params are denied. but, any context params that not CONTEXT_ are allowed. 
			if (context.ContextData.ContainsKey(ConfigBase.CONTEXT_QUERY_QueryKey)) { queryKey = (string)context.ContextData[ConfigBase.CONTEXT_QUERY_QueryKey]; }

			if (!string.IsNullOrEmpty(queryKey))
			{
				log_fatal_prefix += "[" + queryKey + "] ";
				log_front_prefix += "[" + queryKey + "] ";
			}

			log().Debug(log_fatal_prefix + "[Requesting] HttpRequestMessage:\r\n" + Log.SecureMessage(httpRequestMessage)); //default redacted, unless disable it. 
			try
            {
                // Calling .Result blocks the thread, and a failed send arrives as an
                // AggregateException, which the catch below wraps.
                context.HttpResponseMessage = client.SendAsync(httpRequestMessage).Result;

                if (!context.HttpResponseMessage.IsSuccessStatusCode)
                {
                    var ex = new HttpResponseException(log_front_prefix + "service responsed an error for the request", context.HttpResponseMessage);

                    var authHeaderContext = context.ResolveAuthHeaderContext();
                    authHeaderContext.ExecuteRequest = executeRequest; //for log message
                    authHeaderContext.HttpResponseMessage = context.HttpResponseMessage;
                    authHeaderContext.ResponseHeader = ex.MessageHeader;
                    authHeaderContext.ResponseBody = ex.MessageBody;

                    // A null newHeader tells an override that this call comes from an error
                    // response, not from a token query.
                    CheckOAuthResponseHeader(null, authHeaderContext, config);

                    throw ex;
                }

                context.ResponseBody = context.HttpResponseMessage.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                throw new Exception(log_front_prefix + "error when send-request/receive-response. request:\r\n" + httpRequestMessage.RequestUri, ex);
            }

			return HandleResponseBody(executeRequest, context, config);
        }

		/// <summary>
		/// Logs the body truncated and redacted, parses it, and stores the result in ValueParsed.
		/// When the DebugResponseVsParsed key is in the context data, it also logs the full raw
		/// body next to the redacted parsed value.
		/// </summary>
		public T HandleResponseBody<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
		{
            log().Debug("[Response] response body:\r\n" + PrintResponseBody(context.ResponseBody));

            context.ValueParsed = ParseResponse<T>(executeRequest, context, config);

            if (context.ContextData.ContainsKey(ConfigBase.CONTEXT_LogOptions_DebugResponseVsParsed))
            {
                log().Debug("[Response] " + ConfigBase.CONTEXT_LogOptions_DebugResponseVsParsed + ":\r\nRESPONSE----->\r\n" + context.ResponseBody + "\r\nPARSED----->\r\n" + Log.SecureObject(context.ValueParsed));
            }
            return context.ValueParsed;
		}

		/// <summary>
		/// With no token held, the method falls through to RefreshAccessToken. Otherwise it
		/// compares the token's age with AccessTokenExpireTimeSpan: with a 30-minute span, a token
		/// fetched 10 minutes ago is kept and the method returns, while one fetched 40 minutes ago
		/// is logged as expired and refreshed.
		/// </summary>
		void SyncRequestHeader(ExecuteRequestBase executeRequest, ExecuteContext<OAuthHeaderReader> authHeaderContext, OAuthHeaderReader newHeader, Dictionary<string, AlternativeAction> newAltsByActionPath, ConfigBase config)
		{
			var sessionConfig = config.SessionConfig;

			//first time communication with server, it will always be required authentication, get access_token and put in request header. 

			if (!string.IsNullOrEmpty(this.OAuthHeaderReader.ResponseCommandLine))
			{
				var isTokenNewEnough = false;

				// A zero or negative span leaves isTokenNewEnough false, so the token is refreshed
				// on every call.
				if (sessionConfig.AccessTokenExpireTimeSpan <= TimeSpan.Zero) //never expired locally defined
				{
					isTokenNewEnough = false;
				}
				else if ((DateTime.Now - this.OAuthHeaderReader.TokenLastRetreiveTime) < sessionConfig.AccessTokenExpireTimeSpan)
				{
					isTokenNewEnough = true;
				}
				else
				{
					log().Debug("[AccessToken] current access token is expired within " + sessionConfig.AccessTokenExpireTimeSpan + ". will retreive a new one.");
				}

				if (isTokenNewEnough)
				{
					//leave request authentication header along. this method does nothing
					return;
				}
			}

			RefreshAccessToken(executeRequest, newHeader, authHeaderContext, newAltsByActionPath, config);
		}

        /// <summary>
        /// An empty hook. It is called after a non-success response (newHeader null), after a
        /// successful token query, and after a fallback response has been applied. Overrides can
        /// throw to stop the flow.
        /// </summary>
        protected virtual void CheckOAuthResponseHeader(OAuthHeaderReader newHeader, ExecuteContext<OAuthHeaderReader> authHeaderContext, ConfigBase config)
        {
        }

		/// <summary>
		/// Returns at once when SkipRefreshAccessToken is set. When the caller passes a non-null
		/// newHeader, no query is made and OAuthHeaderReader is left unchanged; only the elapsed
		/// time is logged.
		/// </summary>
		protected void RefreshAccessToken(ExecuteRequestBase executeRequest, OAuthHeaderReader newHeader, ExecuteContext<OAuthHeaderReader> authHeaderContext, Dictionary<string, AlternativeAction> newAltsByActionPath, ConfigBase config)
        {
			var sessionConfig = config.SessionConfig;

			if (sessionConfig.OAuthClient_SkipRefreshAccessToken)
			{
				return;
			}

			//retrieve access token, only when refreshing.
			using (var client = FactorHttpClient(executeRequest.OAuthRequest.BaseUrl, config).Item1)
			{
				var sw = new Stopwatch(); sw.Start();

				if (newHeader == null)
				{
					try
					{
						newHeader = QueryAccessToken(executeRequest, client, authHeaderContext, config);
                    }
                    catch (Exception ex)
                    {
                        log().Error("[AccessToken] query error", ex);

                        // The fallback context is aimed at the token endpoint's action path, so
                        // alternative actions registered for that path handle token-query
                        // failures.
                        var fallbackExecuteContext = authHeaderContext.FallbackExecuteContext;
                        fallbackExecuteContext.ExecuteException = ex;
                        fallbackExecuteContext.ExecuteRequest = new ExecuteRequestBase() { OAuthRequest = new OAuthRequest() { BaseUrl = executeRequest.OAuthRequest.BaseUrl, ActionPath = config.EndPointsConfig.QueryOauthToken } };
                        // The return value is not used. The result is read back from
                        // authHeaderContext.FallbackExecuteContext, which is the same object
                        // passed in here.
                        GetFallbackResponse<OAuthHeaderReader>(newAltsByActionPath, fallbackExecuteContext, config);
                        //user defined a special alt handler with action path = query_oauth_token
                        //user can return something that's 200 only when a expired access_token exception condition is met
                        if (authHeaderContext.FallbackExecuteContext.ValueParsed != null)
                        {
                            log().Warn("[AccessToken] execute redirected." + Log.SecureMessage(authHeaderContext.ExecuteRequest));
                            newHeader = authHeaderContext.FallbackExecuteContext.ValueParsed;
                        }
                        else
						{
							//if another error, plainly throw it.
							throw;
						}
					}
					// Only ResponseCommandLine is copied from the new header, and the retrieval
					// time is reset. The next age check in SyncRequestHeader therefore counts from
					// now.
					CheckOAuthResponseHeader(newHeader, authHeaderContext, config);

                    this.OAuthHeaderReader.ResponseCommandLine = newHeader.ResponseCommandLine;
					this.OAuthHeaderReader.TokenLastRetreiveTime = DateTime.Now;
				}

				sw.Stop();
				log().Debug("[AccessToken] query took " + sw.Elapsed);
			}
        }

		/// <summary>
		/// Posts the current OAuthHeaderReader's properties as form fields to the QueryOauthToken
		/// endpoint under the request's base URL. The call goes through SendRequest with the auth
		/// header context, so error handling and parsing match ordinary requests. ParseResponse
		/// then deserializes into the reader's runtime type.
		/// </summary>
		protected virtual OAuthHeaderReader QueryAccessToken(ExecuteRequestBase executeRequest, HttpClient client, ExecuteContext<OAuthHeaderReader> authHeaderContext, ConfigBase config)
		{
			log().Debug("[AccessToken] OAuthHeaderReader:\r\n" + Log.SecureMessage(this.OAuthHeaderReader)); //redacted

			var endPointsConfig = config.EndPointsConfig;

			var httpRequestMessage = new HttpRequestMessage()
			{
				Method = HttpMethod.Post,
				RequestUri = new Uri(OAuthRequest.GetRequestUrl(executeRequest.OAuthRequest.BaseUrl, endPointsConfig.QueryOauthToken)),
				Content = new FormUrlEncodedContent(JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(this.OAuthHeaderReader)))
			};

			httpRequestMessage.Headers.Accept.TryParseAdd(executeRequest.HttpRequestHeader.AcceptContentType); //to stop accept application/json;charset=UTF-8
			if (httpRequestMessage.Content != null)
			{
				httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}

			log().Debug("[AccessToken] requesting:\r\n" + Log.SecureMessage(httpRequestMessage)); //redacted
			return SendRequest<OAuthHeaderReader>(executeRequest, client, httpRequestMessage, authHeaderContext, config);
		}

		/// <summary>
		/// Keeps at most the first 1000 characters before redaction. A null body throws
		/// NullReferenceException at the Length check.
		/// </summary>
		static string PrintResponseBody(string responseBody)
		{
			if (responseBody.Length > 1000) { responseBody = responseBody.Substring(0, 1000); } //this call is NOT responsible for error json formatting. exception is handled in outter.
			return Log.SecureMessage(responseBody);
		}

		/// <summary>
		/// Looks up an alternative action in this order: the first non-null result from config
		/// FlowConfig handler functions given the action path, then the per-call dictionary, then
		/// AltsByActionPath. If none matches, it returns default(T) and leaves the context
		/// untouched.
		/// </summary>
		protected T GetFallbackResponse<T>(Dictionary<string, AlternativeAction> newAltsByActionPath, ExecuteContext<T> fallbackExecuteContext, ConfigBase config)
		{
			var actionPath = fallbackExecuteContext.ExecuteRequest.ActionPath;

			var altFallback = (from alt in config.FlowConfig.AltsHandlersByActionPath.Select(i => i(actionPath)) where alt != null select alt).FirstOrDefault();
			if (altFallback == null)
			{
                var altByActionPath = new Dictionary<string, AlternativeAction>[] { newAltsByActionPath, this.AltsByActionPath }.FirstOrDefault(i => i != null && i.ContainsKey(actionPath));
                if (altByActionPath != null)
                {
                    altFallback = altByActionPath[actionPath];
                }
			}

			if (altFallback == null)
			{
                return default(T);
            }

			var response = altFallback(fallbackExecuteContext, config);

			if (response is ExecuteContext<T>)
            {
                var response2 = (ExecuteContext<T>)response;
                fallbackExecuteContext.ResponseContentType = response2.ResponseContentType;
                fallbackExecuteContext.ResponseBody = response2.ResponseBody;
                fallbackExecuteContext.ValueParsed = response2.ValueParsed;
            }
			else
			{
				// The cast throws InvalidCastException for an incompatible type, and throws for a
				// null return when T is a value type.
				fallbackExecuteContext.ValueParsed = (T)response;
			}

			// The debug keys include ExceptionTimeStamp, so fallbacks with different timestamps
			// keep separate entries, while a repeated timestamp overwrites them.
			var execeptionContextData = fallbackExecuteContext.ContextData;
			execeptionContextData["debug_" + fallbackExecuteContext.ExceptionTimeStamp.ToString() + "_execute_exception"] = fallbackExecuteContext.ExecuteException;
			execeptionContextData["debug_" + fallbackExecuteContext.ExceptionTimeStamp.ToString() + "_execute_ExecuteRequest"] = Log.SecureMessage(fallbackExecuteContext.ExecuteRequest);
			execeptionContextData["debug_" + fallbackExecuteContext.ExceptionTimeStamp.ToString() + "_execute_ActionPath"] = actionPath;

			// The fallback's content type and body are checked by the hook in a fresh auth-typed
			// context built with config.RetryHandling.
			var responseContext = new ExecuteContext<OAuthHeaderReader>(config.RetryHandling);
			responseContext.ResponseContentType = fallbackExecuteContext.ResponseContentType;
			responseContext.ResponseBody = fallbackExecuteContext.ResponseBody;
			CheckOAuthResponseHeader(null, responseContext, config);

			fallbackExecuteContext.IsFallbackExeHandled = true;
			return fallbackExecuteContext.ValueParsed;
		}

		/// <summary>
		/// Parses the body as the response's own content type when one is known, otherwise as the
		/// request's Accept type. A mismatch is only logged; for example, Accept application/json
		/// with a text/html response is handled as HTML.
		/// </summary>
		T ParseResponse<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
		{
			var type = typeof(T);
			// A request for OAuthHeaderReader is widened to the runtime type of the held reader,
			// so JSON fields of a derived reader are filled.
			if (type == typeof(OAuthHeaderReader)) { type = this.OAuthHeaderReader.GetType(); }

			var acceptContentType = executeRequest.HttpRequestHeader.AcceptContentType;
			var responseContentType = GetResponseContentType(context);
			var useContentType = "";
			if (!string.IsNullOrEmpty(responseContentType))
			{
				if (responseContentType == acceptContentType)
				{
					this.log().Debug("[Response] content type in response header detected. it is in range of request accept header. " + responseContentType);
				}
				else
				{
					this.log().Debug("[Response] content type in response header detected. it is not in range of request accept header. " + responseContentType);
				}

				useContentType = responseContentType;
			}
			else
			{
				this.log().Debug("[Response] content type is not in response header. using request accept header instead. " + acceptContentType);

				useContentType = acceptContentType;
			}


			var value = ParseResponseBody(executeRequest, context, type, useContentType, config);
            return (T)value;
		}

		/// <summary>
		/// A content type set directly on the context, for example copied from a fallback, takes
		/// precedence. Otherwise MediaType from the HTTP header is used, which drops parameters:
		/// "application/json; charset=utf-8" yields "application/json".
		/// </summary>
		protected static string GetResponseContentType<T>(ExecuteContext<T> context)
        {
            var responseContentType = "";
            if (!string.IsNullOrEmpty(context.ResponseContentType))
            {
                responseContentType = context.ResponseContentType;
            }
            else if(context.HttpResponseMessage != null
                && context.HttpResponseMessage.Content != null && context.HttpResponseMessage.Content.Headers.ContentType != null)
			{
				responseContentType = context.HttpResponseMessage.Content.Headers.ContentType.MediaType;
			}

            return responseContentType;
        }

		/// <summary>
		/// Session handlers are tried first in order. The first that returns true supplies the
		/// value, and one that throws is logged and skipped. After that the content type must match
		/// exactly and case-sensitively: JSON is deserialized, HTML raises an exception carrying
		/// its text, and any other type raises NotSupportedException.
		/// </summary>
		private object ParseResponseBody(ExecuteRequestBase executeRequest, ExecuteContext context, Type type, string contentType, ConfigBase config)
		{
			var log_prefix = "";

			var queryKey = "";
			//elemental rule: any CONTEXT_ not in context params are denied. but, any context params that not CONTEXT_ are allowed. 
			if (context.ContextData.ContainsKey(ConfigBase.CONTEXT_QUERY_QueryKey)) { queryKey = (string)context.ContextData[ConfigBase.CONTEXT_QUERY_QueryKey]; }

			log_prefix = "[Response] " + (string.IsNullOrEmpty(queryKey) ? "" : ("[" + queryKey + "] "));

			var sessionConfig = config.SessionConfig;

			var responseBody = context.ResponseBody;

			if (sessionConfig.SessionHandlers != null)
			{
				foreach (var sessionHandler in sessionConfig.SessionHandlers)
                {
                    object parsedValue;
                    try
                    {
                        if (sessionHandler.ParseResponse(executeRequest, context, type, contentType, config, out parsedValue)) { return parsedValue; }
                    }
                    catch (Exception ex)
                    {
                        log().Error(log_prefix + "parse response with SessionHandler failed", ex);
                    }
				}
			}

			if (contentType == "application/json")
			{
                try
                {
                    // The page context is built before deserializing so that the error callback
                    // can print the source around a reader error.
                    var pageContext = new FlatTablePageContext(config, responseBody, log);

                    return JsonConvert.DeserializeObject(responseBody, type, new JsonSerializerSettings()
                    {
                        Error = (object sender, ErrorEventArgs e) =>
                        {
                            if (e.ErrorContext.Error is JsonReaderException) 
                            {
                                pageContext.PrintErrorSource(config, e.ErrorContext.Error as JsonReaderException);
                                // Leaving the error unhandled lets the JsonReaderException reach
                                // the catch below, where it becomes a FrontException. Other
                                // serializer errors are not caught here.
                                e.ErrorContext.Handled = false;
                            }
                        }
                    });
                }
                catch (JsonReaderException ex)
                {
                    log().Error(log_prefix + "parse response in json failed. response in raw is ----->\r\n" + PrintResponseBody(responseBody), ex);
                    throw new FrontException("parse response failed." + ex.Message, ex);
                    //can be <html><body> from an proxy/firewall e.g.
                }
			}
            else if (contentType == "text/html")
            {
                // Throws a FrontException with the page text when the HTML loads. Otherwise it
                // returns, and the generic exception on the next line is thrown instead.
                ThrowResponseInHtmlException(responseBody, new Exception("try print response in html.")); //wrap other exception.
                throw new Exception("parse response in HTML is not supported. response in raw is ----->\r\n" + PrintResponseBody(responseBody));
            }

            throw new NotSupportedException("response content type is not supported:" + contentType + ". response in raw is ----->\r\n" + PrintResponseBody(responseBody));
		}

		/// <summary>
		/// Line breaks are inserted before closing heading and paragraph tags so that block text
		/// stays separate in InnerText. All newlines are then turned into &lt;br/&gt;, and each run
		/// of &lt;br/&gt; followed by spaces collapses to CRLF: "Title\r\n   Body" becomes
		/// "Title&lt;br/&gt;   Body", then "Title\r\nBody". Any remaining consecutive &lt;br/&gt;
		/// collapse to one.
		/// </summary>
		void ThrowResponseInHtmlException(string response, Exception orinalException)
        {
            var funcHtmlParsed = false;
            var response2 = response.Replace("</h", "\r\n</h").Replace("</p>", "\r\n</p>");
            var htmlDoc = new HtmlDocument();
            try
            {
                htmlDoc.LoadHtml(response2);
                funcHtmlParsed = true;
            }
            catch (Exception ex)
            {
                this.log().Debug("[ResponseBody] parse response failed. parse Html failed.", ex);
            }

            if (funcHtmlParsed)
            {
                response2 = htmlDoc.DocumentNode.InnerText;

                response2 = response2.Replace("\r\n", "<br/>").Replace("\r", "<br/>").Replace("\n", "<br/>");
                response2 = Regex.Replace(response2, @"(\<br/\>[ ]+)+[ ]?", "\r\n"); //replace <br/> and followed by space to\r\n
                response2 = Regex.Replace(response2, @"(\<br/\>)+", "<br/>");

                response2 = response2.Trim();

                throw new FrontException(response2, new AggregateException("response in html extraction with &lt;br/&gt; replaced.", orinalException));
            }
        }

		HttpClient FactorHttpClient(string baseUrl, out HttpClientHandler httpClientHandler, ConfigBase config)
		{
			var webProxyConfig = config.WebProxyConfig;
			var sessionConfig = config.SessionConfig;

			// The custom proxy for baseUrl is passed as a lambda, so it is looked up only if the
			// handler factory calls it.
			httpClientHandler = webProxyConfig.FactorHttpClientHandler(() => config.BussinessService.GetCustomProxy(baseUrl));
			httpClientHandler.CookieContainer = new CookieContainer();

			// The SetCookie value is used unless it equals ConfigBase.CONTEXT_INPUT.
			if (sessionConfig.CustomConfigs.ContainsKey(ConfigBase.CUSTOM_SessionHttpRequest_SetCookie) && sessionConfig.CustomConfigs[ConfigBase.CUSTOM_SessionHttpRequest_SetCookie] != ConfigBase.CONTEXT_INPUT)
			{
				// The value is split on ';' and then '='. "a=1; b=2" gives a=1 and b=2, "flag"
				// gives flag with an empty value, and "a=b=c" keeps only "b". A repeated name
				// makes ToDictionary throw ArgumentException.
				var cookieDictionary = sessionConfig.CustomConfigs[ConfigBase.CUSTOM_SessionHttpRequest_SetCookie].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Split(new char[] { '=' })).ToDictionary(ii => ii[0].Trim(), ii => ii.Length > 1 ? ii[1].Trim() : "");
				foreach (var cookieKey in cookieDictionary.Keys)
				{
					// Every cookie is scoped to baseUrl, so it is sent only to that host.
					httpClientHandler.CookieContainer.Add(new Uri(baseUrl), new Cookie(cookieKey, cookieDictionary[cookieKey]));
				}
			}

			//http client can be re-used. httphandler is not. but they have 1:1 binding
			var httpClient = new HttpClient(httpClientHandler, true)
			{
				Timeout = GetHttpClientTimeout(config) //effective on anycall/query
			};

			return httpClient;
		}

		/// <summary>
		/// The session timeout becomes the whole-request HttpClient timeout. A zero or negative
		/// SessionTimeout makes the Timeout setter throw ArgumentOutOfRangeException.
		/// </summary>
		protected virtual TimeSpan GetHttpClientTimeout(ConfigBase config)
		{
			var sessionConfig = config.SessionConfig;

            return TimeSpan.FromMinutes(new[] { sessionConfig.SessionTimeout.TotalMinutes }.Sum());
		}
	}

	/// <summary>
	/// Used only as an intermediate shape to turn the stored secret into header entries.
	/// </summary>
	public class OAuthHeaderWriter
	{
		/// <summary>
		/// The property is get-only, so Json.NET ignores it when reading and writes it as
		/// "Authorization" when serializing, producing "Bearer " followed by the secret.
		/// </summary>
		[JsonProperty(PropertyName = "Authorization")] //for user has local property "Authorization" which is already reserved.
		public string OAuthCommandLine
		{
			get { return "Bearer " + _RESERVED_01_SECRET; }
		}

		/// <summary>
		/// Filled from the same-named JSON property of the serialized OAuthHeaderReader.
		/// </summary>
		public string _RESERVED_01_SECRET { get; set; }
	}
}
