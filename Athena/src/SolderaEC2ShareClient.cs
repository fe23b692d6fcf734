/*
 * Lets one host client's run feed shared rows that SolderaEC2CopyClient instances read. Statics
 * are per closed THost type and keyed by connection unique name: a result set, a reset event and a
 * version counter. Construction clears the shared rows and resets the event, queries go through
 * the host, and Close sets the event to release waiting copies.
 */
using Amazon.Athena;
using Amazon.Athena.Model;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Athena
{
    public class SolderaEC2ShareClient<THost> : SolderaEC2ClientBase where THost : SolderaEC2ClientBase
    {
        public static readonly Dictionary<String, ResultSet> ResultSetShareFresh
            = new Dictionary<string, ResultSet>();
        public static readonly Dictionary<String, ManualResetEvent> ResultSetShareEvent
            = new Dictionary<string, ManualResetEvent>();
        public static readonly Dictionary<String, int> Version
            = new Dictionary<string, int>();

        private SolderaEC2ClientBase host;
        private String uniqueRequest;
        private ManualResetEvent rsShareEvent;
        
        public SolderaEC2ShareClient(THost host) : base(host.Ec2ApiConnection)
        {
            // singletonShare is static in a generic class, so it serializes construction only
            // among shares with the same THost.
            lock (singletonShare)
            {
                InstanceShare(host);
                // Resetting makes new copies block until this run closes, and clearing drops the
                // rows of the previous run.
                rsShareEvent.Reset();
                rsShareFresh.Rows.Clear();
                GC.Collect();
            }
        }

        private void InstanceShare(THost host)
        {
            this.host = host;
            DisplayName = host.Ec2ApiConnection.GetDisplayName();
            // Adopting the host's dictionaries lets WaitForQueryToComplete and GetQueryResults on
            // this instance see the task and result the host registers.
            requests = host.Requests;
            tokens = host.Tokens;
            resultSet = host.ResultSet;
            uniqueRequest = host.Ec2ApiConnection.GetUniqueName();

            lock (ResultSetShareFresh)
            {
                if (!ResultSetShareFresh.ContainsKey(uniqueRequest))
                {
                    ResultSetShareFresh.Add(uniqueRequest, new ResultSet());
                }
            }
            rsShareFresh = ResultSetShareFresh[uniqueRequest];
            lock (ResultSetShareEvent)
            {
                if (!ResultSetShareEvent.ContainsKey(uniqueRequest))
                {
                    ResultSetShareEvent.Add(uniqueRequest, new ManualResetEvent(false));
                }
            }
            rsShareEvent = ResultSetShareEvent[uniqueRequest];

            lock (Version)
            {
                SolderaEC2CopyClient.StartCheckVersion(Version, uniqueRequest);
            }

            SOLDERALogger.DEFAULT.Debug(host.GetType() + " share reset.\r\n" + DisplayName);
            //因为host并未直接返回结果，所以需要把share后的对象叛逆给host
            host.RsShareFresh = rsShareFresh;
        }
        public override String GetAWSResultsResponse(GetQueryResultsRequest request)
        {
            SOLDERALogger.DEFAULT.Debug(host.GetType() + " share request.\r\n" + DisplayName);
            return host.GetAWSResultsResponse(request);
        }

        public override void Close()
        {
            SOLDERALogger.DEFAULT.Debug(host.GetType() + " share end.\r\n" + DisplayName);
            //因为是share request所以此处不用置空。但share的event需要置位true
            rsShareEvent.Set();

            // Disposes the host connection's EC2 client after releasing copies; a later Connect on
            // that connection assigns a new one.
            host.Ec2ApiConnection.AmazonEC2Client.Dispose();
            SOLDERALogger.DEFAULT.Debug("host AmazonEC2Client closed");
        }

        //外部类return，但每次都会被重新创建，因此lock上下文串行化丢到该方法，static也避免反复创建
        private static readonly Object singletonShare = new Object();
    }
}
