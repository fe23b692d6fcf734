/*
 * Presents Athena-style query calls over EC2 describe work that subclasses queue as tasks. A read
 * goes through GetQueryResultsResponse, then the subclass's GetAWSResultsResponse, which registers
 * a task and a token under an execution ID, then WaitForQueryToComplete, which starts the task and
 * waits, then GetQueryResults, which hands over and removes the ResultSet the task stored. The
 * requests, tokens and resultSet dictionaries carry the state along this path, and a share client
 * replaces them with its host's.
 */
using Amazon.Athena;
using Amazon.Athena.Model;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Athena
{
    public abstract class SolderaEC2ClientBase : SolderaEC2Client, ISolderaAWSClient
    {
        public Dictionary<String, Task> Requests { get { return this.requests; } }
        public Dictionary<String, String> Tokens { get { return this.tokens; } }
        public Dictionary<String, ResultSet> ResultSet { get { return this.resultSet; } }
        protected Dictionary<String, Task> requests = new Dictionary<String, Task>();
        protected Dictionary<String, String> tokens = new Dictionary<String, String>();
        protected Dictionary<String, ResultSet> resultSet = new Dictionary<String, ResultSet>();

        /// <summary>
        /// Shared result set that collects rows for other clients; SolderaEC2ShareClient assigns it
        /// to its host, and it stays null for clients without a share.
        /// </summary>
        protected ResultSet rsShareFresh;
        public ResultSet RsShareFresh
        {
            get { return this.rsShareFresh; }
            set { this.rsShareFresh = value; }
        }

        public SolderaEC2ClientBase(Ec2ApiConnection _Ec2ApiConnection) : base(_Ec2ApiConnection)
        {
        }

        public String SubmitAWSQuery(String query)
        {
            // Ignores the query and returns the fixed execution ID that SolderaEC2CopyClient
            // requires.
            return "StartQueryExecutionRequest";
        }

        public void WaitForQueryToComplete(String queryExecutionId, int sleepTimeInMs)
        {
            if (!requests.ContainsKey(queryExecutionId))
            {
                // The fixed ID with no registered task counts as finished, so waiting on a
                // submission that was never queued returns at once.
                if ("StartQueryExecutionRequest".Equals(queryExecutionId)) { return; }
                throw new Exception("queryExecutionId " + queryExecutionId + " not found.");
            }
            Task t = requests[queryExecutionId];
            if (t.Exception != null)
            {
                throw new Exception("queryExecutionId " + queryExecutionId + " run failed.", t.Exception);
            }
            // A finished task is left alone; Start on it again would throw.
            if (t.IsCanceled || t.IsCompleted || t.IsFaulted)
            {
                SOLDERALogger.DEFAULT.Debug("queryExecutionId " + queryExecutionId + " running.\r\n" + DisplayName + "\r\n"
                    + this.GetType() + "," + t.Status);
                return;
            }
            else
            {
                SOLDERALogger.DEFAULT.Debug("queryExecutionId " + queryExecutionId + " start run.\r\n" + DisplayName + "\r\n"
                    + this.GetType() + "," + t.Status);
                // Only a Created task is started; one already running is just waited on.
                // sleepTimeInMs is the total wait bound, not a poll interval; on timeout an
                // exception is thrown while the task keeps running.
                if (t.Status == TaskStatus.Created)
                {
                    t.Start();
                }
                if (!t.Wait(sleepTimeInMs))
                {
                    throw new Exception("queryExecutionId " + queryExecutionId + " run failed as time run out processing.\r\n" + DisplayName + "\r\n"
                        + this.GetType() + "," + t.Status);
                }
            }
        }

        public ResultSet GetQueryResults(String queryExecutionId)
        {
            SOLDERALogger.DEFAULT.DebugFormat("Get Query Result response for ID: {0}\r\n" + DisplayName, queryExecutionId);
            if (!resultSet.ContainsKey(queryExecutionId))
            {
                throw new Exception("queryExecutionId " + queryExecutionId + " not found.");
            }
            ResultSet rs = resultSet[queryExecutionId];
            // An empty result without metadata gets empty metadata so callers reading column info
            // see an object instead of null.
            if (rs.Rows.Count == 0 && rs.ResultSetMetadata == null)
            {
                rs.ResultSetMetadata = new ResultSetMetadata();
            }
            // The entry is removed, so a second read of the same ID throws not found even though
            // its task and token remain.
            resultSet.Remove(queryExecutionId);
            GC.Collect();
            return rs;
        }

        public GetQueryResultsResponse GetQueryResultsResponse(String queryExecutionId)
        {
            SOLDERALogger.DEFAULT.DebugFormat("Get Query Result response for ID: {0}\r\n" + DisplayName, queryExecutionId);
            GetQueryResultsRequest request = new GetQueryResultsRequest();
            request.QueryExecutionId = queryExecutionId;
            return GetQueryResultsResponse(request);
        }

        public GetQueryResultsResponse GetQueryResultsResponse(GetQueryResultsRequest getQueryResultsRequest)
        {
            return GetQueryResponse(getQueryResultsRequest);
        }

        public String GetQueryResultToken(String queryExecutionId)
        {
            GetQueryResultsRequest request = new GetQueryResultsRequest();
            request.QueryExecutionId = queryExecutionId;
            GetQueryResultsResponse resultResponse = GetQueryResponse(request);
            return resultResponse.NextToken;
        }

        private GetQueryResultsResponse GetQueryResponse(GetQueryResultsRequest request)
        {
            String queryExecutionId = GetAWSResultsResponse(request);
            // Two minutes is 120000 ms; NextToken is whatever the subclass stored in tokens for
            // this ID, which SolderaEC2CopyClient sets to null.
            WaitForQueryToComplete(queryExecutionId, (int)TimeSpan.FromMinutes(2).TotalMilliseconds);
            return new GetQueryResultsResponse()
            {
                ResultSet = GetQueryResults(queryExecutionId),
                NextToken = tokens[queryExecutionId]
            };
        }

        /// <summary>
        /// Appends the rows to the shared result set and replaces its metadata only when rs carries
        /// some; with no shared set this does nothing.
        /// </summary>
        protected void SyncShareFresh(ResultSet rs)
        {
            if (rsShareFresh != null)
            {
                if (rs.ResultSetMetadata != null)
                {
                    rsShareFresh.ResultSetMetadata = rs.ResultSetMetadata;
                }
                rsShareFresh.Rows.AddRange(rs.Rows);
            }
        }

        public abstract String GetAWSResultsResponse(GetQueryResultsRequest request);

        public abstract void Close();
    }
}
