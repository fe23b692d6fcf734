/*
 * Serves EC2 machine images as paged query results. GetAWSResultsResponse keys each request by its
 * execution ID, or by NextToken when one is present, and returns early for a known key. Otherwise
 * it calls DescribeImages synchronously for non-public images and records a null next token, since
 * the whole list arrives in one response. It then registers an unstarted Task that turns the
 * images into rows, stores them under the key in resultSet and passes them to SyncShareFresh.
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
    public class SolderaEC2ImageClient : SolderaEC2ClientBase
    {
        private string commandSource;
        private Dictionary<string, SolderaColumn> columns;

        public SolderaEC2ImageClient(Ec2ApiConnection _Ec2ApiConnection, Dictionary<string, SolderaColumn> columns, string commandSource)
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

            // A repeated key returns at once, so the images are not fetched again for that key.
            if (requests.ContainsKey(queryExecutionId))
            {
                return queryExecutionId;
            }

            var describeImagesRequest = new DescribeImagesRequest();

            // only get images present in user's account
            var filter = new Filter();
            filter.Name = "is-public";
            filter.Values = new List<string> { "false" };
            describeImagesRequest.Filters = new List<Filter> { filter };

            var imageResponse = _Ec2ApiConnection.AmazonEC2Client.DescribeImages(describeImagesRequest);

            this.tokens.Add(queryExecutionId, null);

            // Collect data in background
            this.requests.Add(queryExecutionId, new Task(() =>
            {
                var temp = SolderaEC2Client.Populate(imageResponse.Images, columns, commandSource + "\r\n" + Ec2ApiConnection.GetUniqueName());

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
