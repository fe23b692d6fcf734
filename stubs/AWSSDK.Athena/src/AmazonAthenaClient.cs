// Stands in for Amazon.Athena.AmazonAthenaClient of the AWSSDK.Athena package (not served for net48):
// sends the Athena JSON 1.1 requests (X-Amz-Target AmazonAthena.<Operation>) to the configured endpoint,
// signed with AWSSDK.Core's SigV4 signer and credentials.
using System;
using System.IO;
using System.Net;
using System.Text;
using Amazon.Athena.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Auth;
using Amazon.Runtime.Internal.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.Athena
{
    public class AmazonAthenaClient : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ConstantClassConverter() }
        };

        private readonly AWSCredentials credentials;
        private readonly AmazonAthenaConfig config;

        public AmazonAthenaClient(AWSCredentials credentials, AmazonAthenaConfig clientConfig)
        {
            this.credentials = credentials;
            this.config = clientConfig;
        }

        public AmazonAthenaClient(AWSCredentials credentials, RegionEndpoint region)
            : this(credentials, new AmazonAthenaConfig { RegionEndpoint = region })
        {
        }

        public AmazonAthenaClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
            : this(new BasicAWSCredentials(awsAccessKeyId, awsSecretAccessKey), region)
        {
        }

        public StartQueryExecutionResponse StartQueryExecution(StartQueryExecutionRequest request)
        {
            return Invoke<StartQueryExecutionResponse>("StartQueryExecution", request);
        }

        public GetQueryExecutionResponse GetQueryExecution(GetQueryExecutionRequest request)
        {
            return Invoke<GetQueryExecutionResponse>("GetQueryExecution", request);
        }

        public GetQueryResultsResponse GetQueryResults(GetQueryResultsRequest request)
        {
            return Invoke<GetQueryResultsResponse>("GetQueryResults", request);
        }

        /// <summary>
        /// Each request is sent once; unlike the SDK client, which retries throttled and
        /// server-side failures under its retry policy, no retry is made here.
        /// </summary>
        private T Invoke<T>(string operation, AmazonWebServiceRequest request) where T : AmazonWebServiceResponse
        {
            var wire = new DefaultRequest(request, "Athena")
            {
                HttpMethod = "POST",
                ResourcePath = "/",
                Endpoint = new Uri(config.DetermineServiceOperationEndpoint(null).URL),
                Content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request, JsonSettings))
            };
            if (config.RegionEndpoint != null)
            {
                wire.AuthenticationRegion = config.RegionEndpoint.SystemName;
            }
            wire.Headers["X-Amz-Target"] = "AmazonAthena." + operation;
            wire.Headers["Content-Type"] = "application/x-amz-json-1.1";
            new AWS4Signer().Sign(wire, config, new RequestMetrics(), credentials);

            var http = (HttpWebRequest)WebRequest.Create(wire.Endpoint);
            http.Method = "POST";
            var proxy = config.GetWebProxy();
            if (proxy != null)
            {
                http.Proxy = proxy;
            }
            foreach (var header in wire.Headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "host": http.Host = header.Value; break;
                    case "content-type": http.ContentType = header.Value; break;
                    case "content-length": break;
                    case "user-agent": http.UserAgent = header.Value; break;
                    default: http.Headers[header.Key] = header.Value; break;
                }
            }
            http.ContentLength = wire.Content.Length;
            using (var body = http.GetRequestStream())
            {
                body.Write(wire.Content, 0, wire.Content.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)http.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            {
                string text;
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                string requestId = response.Headers["x-amzn-RequestId"];
                if ((int)response.StatusCode >= 300)
                {
                    JObject error = null;
                    try { error = JObject.Parse(text); } catch (JsonException) { }
                    string code = (string)(error?["__type"] ?? error?["code"]) ?? response.StatusCode.ToString();
                    code = code.Substring(code.LastIndexOf('#') + 1);
                    string message = (string)(error?["message"] ?? error?["Message"]) ?? text;
                    // Every error response ends as a plain AmazonServiceException with the parsed
                    // code, whereas the SDK client throws the modeled Athena exception types such
                    // as InvalidRequestException.
                    throw new AmazonServiceException(message, (int)response.StatusCode >= 500 ? ErrorType.Receiver : ErrorType.Sender, code, requestId, response.StatusCode);
                }
                var result = JsonConvert.DeserializeObject<T>(text, JsonSettings);
                result.HttpStatusCode = response.StatusCode;
                result.ResponseMetadata = new ResponseMetadata { RequestId = requestId };
                return result;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes the SDK's string constants (EncryptionOption, QueryExecutionState) as JSON strings and
        /// reads them back.
        /// </summary>
        private class ConstantClassConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(ConstantClass).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reader.Value == null ? null : Activator.CreateInstance(objectType, (string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }
        }
    }
}
