/*
 * Serves EBS volumes as paged query results, one DescribeVolumes page per call. The sentinel key
 * StartQueryExecutionRequest asks for the first page, and any other key, taken from NextToken when
 * present, is sent to EC2 as its token. Unlike the instance client, entries stay under the
 * incoming key, with EC2's next token in tokens and an unstarted Task that maps the volumes to
 * rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.Athena;
using Amazon.Athena.Model;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;

namespace Athena
{
    public class SolderaEC2VolumeClient : SolderaEC2ClientBase
    {
        private string commandSource;
        private Dictionary<string, SolderaColumn> columns;

        public SolderaEC2VolumeClient(Ec2ApiConnection _Ec2ApiConnection, Dictionary<string, SolderaColumn> columns, string commandSource) : base(_Ec2ApiConnection)
        {
            this.commandSource = commandSource;
            this.columns = columns;
        }

        /// <summary>
        /// Get Response
        /// </summary>
        public override string GetAWSResultsResponse(GetQueryResultsRequest request)
        {
            var queryExecutionId = request.QueryExecutionId;

            if (!string.IsNullOrEmpty(request.NextToken))
            {
                queryExecutionId = request.NextToken;
            }

            if (requests.ContainsKey(queryExecutionId))
            {
                return queryExecutionId;
            }

            var describeVolumesRequest = new DescribeVolumesRequest();

            // Only later pages carry a token; the first page is requested without one.
            if (queryExecutionId != "StartQueryExecutionRequest")
            {
                describeVolumesRequest.NextToken = queryExecutionId;
            }

            // A MaxResults of zero or less is left unset so the service applies its own page size.
            if (0 < request.MaxResults)
            {
                describeVolumesRequest.MaxResults = request.MaxResults;
            }

            var volResponse = _Ec2ApiConnection.AmazonEC2Client.DescribeVolumes(describeVolumesRequest);

            // For example, the first call stores tokens[StartQueryExecutionRequest] = T1, and a
            // later call with NextToken T1 uses T1 as both the key and the EC2 token.
            this.tokens.Add(queryExecutionId, volResponse.NextToken);

            // Collect data in background
            this.requests.Add(queryExecutionId, new Task(() =>
            {
                var temp = SolderaEC2Client.Populate(volResponse.Volumes, columns, commandSource + "\r\n" + Ec2ApiConnection.GetUniqueName());

                this.resultSet.Add(queryExecutionId, temp);
                this.SyncShareFresh(temp);
            }));

            return queryExecutionId;
        }

        public override void Close()
        {

        }
    }
}
