/*
 * Serves EC2 instances as paged query results, one DescribeInstances page per call. The sentinel
 * key StartQueryExecutionRequest asks for the first page, and any other key is sent to EC2 as its
 * NextToken. Each page is stored under the response RequestId, with EC2's next token recorded in
 * tokens and an unstarted Task that flattens reservations into instance rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Athena;
using Amazon.Athena.Model;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;

namespace Athena
{
    public class SolderaEC2InstanceClient : SolderaEC2ClientBase
    {
        private string commandSource;
        private Dictionary<string, SolderaColumn> columns;

        public SolderaEC2InstanceClient(Ec2ApiConnection _Ec2ApiConnection, Dictionary<string, SolderaColumn> columns, string commandSource)
      : base(_Ec2ApiConnection)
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

            // Entries are stored under the RequestId, not under the incoming key, so this check
            // matches only when a caller passes back an ID that this method returned.
            if (requests.ContainsKey(queryExecutionId))
            {
                return queryExecutionId;
            }

            var describeInstancesRequest = new DescribeInstancesRequest();

            if (queryExecutionId != "StartQueryExecutionRequest")
            {
                describeInstancesRequest.NextToken = queryExecutionId;
            }

            // A MaxResults of zero or less is left unset so the service applies its own page size.
            if (0 < request.MaxResults)
            {
                describeInstancesRequest.MaxResults = request.MaxResults;
            }

            var instancesResponse = _Ec2ApiConnection.AmazonEC2Client.DescribeInstances(describeInstancesRequest);

            // Amazon.EC2.Model.DescribeInstancesResponse
            queryExecutionId = instancesResponse.ResponseMetadata.RequestId;
            // For example, a first call returns request ID R1, and tokens[R1] holds EC2's token
            // T1, or null on the last page.
            this.tokens.Add(queryExecutionId, instancesResponse.NextToken);

            // Collect data in background
            this.requests.Add(queryExecutionId, new Task(() =>
            {
                // Reservations are flattened, so two reservations with 3 and 1 instances hand 4
                // instances to Populate.
                var temp = SolderaEC2Client.Populate(instancesResponse.Reservations.SelectMany(r => r.Instances), columns, commandSource + "\r\n" + Ec2ApiConnection.GetUniqueName());

                this.resultSet.Add(queryExecutionId, temp);
                this.SyncShareFresh(temp);
            })); ;

            return queryExecutionId;
        }

        public override void Close()
        {

        }
    }
}
