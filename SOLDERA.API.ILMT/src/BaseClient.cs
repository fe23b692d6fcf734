/*
 * Extends a RestSharp client so that each request sent through Execute first sets process-wide
 * certificate validation and TLS 1.2/1.1, and a status-code-0 response is then logged. The
 * constructor binds one deserializer to three JSON content types and fixes the base address. Get
 * runs Execute and returns the body text or null, logging any non-200 result. LogError builds a
 * message from the base address, resource, status, parameters and body, and passes it with an
 * exception to the shared SOLDERA logger.
 */
using System;
using RestSharp;
using System.Net;
using SOLDERALog;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using RestSharp.Deserializers;
using System.Linq;

namespace SOLDERA.API.ILMT
{
    public class BaseClient : RestClient
    {
        /// <summary>
        ///  SecurityProtocolType extension enum.
        /// </summary>
        public static class SecurityProtocolTypeExtensions
        {
            /// <summary>
            /// Holds the numeric SslProtocols value as a SecurityProtocolType; Execute ORs Tls12
            /// and Tls11 into ServicePointManager.SecurityProtocol.
            /// </summary>
            public const SecurityProtocolType Tls12 = (SecurityProtocolType)SslProtocols.Tls12;
            public const SecurityProtocolType Tls11 = (SecurityProtocolType)SslProtocols.Tls11;
            public const SecurityProtocolType SystemDefault = (SecurityProtocolType)0;
        }

        /// <summary>
        ///  SslProtocols extension enum.
        /// </summary>
        public static class SslProtocolsExtensions
        {
            public const SslProtocols Tls12 = (SslProtocols)SecurityProtocolType.Tls12;
            public const SslProtocols Tls11 = (SslProtocols)SecurityProtocolType.Tls11;
        }

        /// <summary>
        /// new Uri throws on a null or relative baseUrl, so a bad address fails here at
        /// construction rather than at the first request.
        /// </summary>
        public BaseClient(IDeserializer serializer, string baseUrl)
        {
            AddHandler("application/json", serializer);
            AddHandler("text/json", serializer);
            AddHandler("text/x-json", serializer);
            BaseUrl = new Uri(baseUrl);
        }

        private void TimeoutCheck(IRestRequest request, IRestResponse response)
        {
            // Timeout
            if (response.StatusCode == 0)
            {
                LogError(BaseUrl, request, response);
            }
        }

        /// <summary>
        /// Returns Content only for status 200; every other status, 204 included, gives null after
        /// logging.
        /// </summary>
        public string Get(IRestRequest request)
        {
            var response = Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = response.Content;
                return content;
            }
            else
            {
                LogError(BaseUrl, request, response);
            }

            return null;
        }

        /// <summary>
        /// Accepts a certificate only when validation reported no policy errors; any chain or name
        /// error rejects it.
        /// </summary>
        public static bool TrustAllCertificateCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        public override IRestResponse Execute(IRestRequest request)
        {
            // Removing before adding leaves exactly one copy of the handler on the static
            // callback, however many times Execute runs.
            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(TrustAllCertificateCallback);
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(TrustAllCertificateCallback);
            // Overwrites the process-wide setting on every call, which affects all other
            // connections in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolTypeExtensions.Tls12 | SecurityProtocolTypeExtensions.Tls11;

            var response = base.Execute(request);
            TimeoutCheck(request, response);

            return response;
        }

        private void LogError(Uri BaseUrl, IRestRequest request, IRestResponse response)
        {
            // Each parameter becomes name=value, with NULL for a null value, for example "page=2,
            // q=NULL".
            var parameters = string.Join(", ", request.Parameters.Select(x => x.Name.ToString() + "=" + ((x.Value == null) ? "NULL" : x.Value)).ToArray());
            string logMsg = null;
            // Token requests leave out the parameter list, and about requests log a fixed path
            // instead of the resource.
            if (request.Resource.Contains("/api/get_token"))
            {
                logMsg = "Request to " + BaseUrl.AbsoluteUri + request.Resource + " failed with status code " + response.StatusCode + ", and content: " + response.Content;
            }
            else if (request.Resource.Contains("api/sam/about"))
            {
                logMsg = "Request to " + BaseUrl.AbsoluteUri + "/api/sam/about failed with status code " + response.StatusCode + ", and content: " + response.Content;
            }
            else
            {
                logMsg = "Request to " + BaseUrl.AbsoluteUri + request.Resource + " failed with status code " + response.StatusCode + ", parameters: " + parameters + ", and content: " + response.Content;
            }

            Exception ex;
            // A transport exception is logged together with the message; otherwise the message
            // becomes the exception text and is cleared so it appears once.
            if (response != null && response.ErrorException != null)
            {
                ex = response.ErrorException;
            }
            else
            {
                ex = new Exception(logMsg);
                logMsg = string.Empty;
            }

            SOLDERALog.SOLDERALogger.DEFAULT.Error(logMsg, ex);
        }
    }
}
