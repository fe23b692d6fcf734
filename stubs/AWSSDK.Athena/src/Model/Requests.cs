// Stands in for the request/response types of Amazon.Athena.Model in the AWSSDK.Athena package (not
// served for net48); property names are the Athena JSON member names, so they go on the wire as they are.
using Amazon.Runtime;

namespace Amazon.Athena.Model
{
    public class StartQueryExecutionRequest : AmazonWebServiceRequest
    {
        public string QueryString { get; set; }
        public QueryExecutionContext QueryExecutionContext { get; set; }
        public ResultConfiguration ResultConfiguration { get; set; }
    }

    public class StartQueryExecutionResponse : AmazonWebServiceResponse
    {
        public string QueryExecutionId { get; set; }
    }

    public class GetQueryExecutionRequest : AmazonWebServiceRequest
    {
        public string QueryExecutionId { get; set; }
    }

    public class GetQueryExecutionResponse : AmazonWebServiceResponse
    {
        public QueryExecution QueryExecution { get; set; }
    }

    public class GetQueryResultsRequest : AmazonWebServiceRequest
    {
        public string QueryExecutionId { get; set; }
        public string NextToken { get; set; }
        public int? MaxResults { get; set; }
    }

    public class GetQueryResultsResponse : AmazonWebServiceResponse
    {
        public ResultSet ResultSet { get; set; }
        public string NextToken { get; set; }
    }
}
