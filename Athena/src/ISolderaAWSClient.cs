/*
 * Declares what a client wrapper offers: start a query, poll it until it ends, read its results as
 * a whole set, as a first-page response, page by page or as a next token, expose the underlying
 * client and its connection, and close.
 */
using Amazon.Athena.Model;

namespace Athena
{
    public interface ISolderaAWSClient
    {
        object AmazonClient { get; }

        SolderaDescribeConnection GetDescribeConnection();

        ResultSet GetQueryResults(string queryExecutionId);
        GetQueryResultsResponse GetQueryResultsResponse(GetQueryResultsRequest getQueryResultsRequest);

        GetQueryResultsResponse GetQueryResultsResponse(string queryExecutionId);
        string GetQueryResultToken(string queryExecutionId);

        string SubmitAWSQuery(string query);

        void WaitForQueryToComplete(string queryExecutionId, int sleepTimeInMs);

        void Close();
    }
}
