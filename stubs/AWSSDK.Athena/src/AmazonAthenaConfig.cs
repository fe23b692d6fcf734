// Stands in for Amazon.Athena.AmazonAthenaConfig of the AWSSDK.Athena package (not served for net48):
// the client settings (RegionEndpoint, ServiceURL, proxy) taken from AWSSDK.Core's ClientConfig.
using Amazon.Runtime;
using Amazon.Runtime.Endpoints;
using Amazon.Runtime.Internal;

namespace Amazon.Athena
{
    public class AmazonAthenaConfig : ClientConfig
    {
        public AmazonAthenaConfig()
            : base(new DefaultConfigurationProvider(new IDefaultConfiguration[] { new DefaultConfiguration { Name = DefaultConfigurationMode.Standard, RetryMode = RequestRetryMode.Standard } }))
        {
            // ServiceId lets ClientConfig.ServiceURL pick up AWS_ENDPOINT_URL_ATHENA / AWS_ENDPOINT_URL.
            ServiceId = "Athena";
            AuthenticationServiceName = "athena";
        }

        public override string RegionEndpointServiceName { get { return "athena"; } }

        public override string ServiceVersion { get { return "2017-05-18"; } }

        public override string UserAgent { get { return "aws-sdk-dotnet-athena/" + ServiceVersion; } }

        /// <summary>
        /// ServiceURL when one is configured, otherwise the regional Athena endpoint.
        /// </summary>
        public override Endpoint DetermineServiceOperationEndpoint(ServiceOperationEndpointParameters parameters)
        {
            if (!string.IsNullOrEmpty(ServiceURL))
            {
                return new Endpoint(ServiceURL);
            }
            return new Endpoint("https://athena." + RegionEndpoint.SystemName + "." + RegionEndpoint.PartitionDnsSuffix);
        }
    }
}
