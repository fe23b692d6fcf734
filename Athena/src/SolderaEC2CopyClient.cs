/*
 * Serves rows that a SolderaEC2ShareClient gathered for Instances, Images or Volumes instead of
 * querying EC2 itself. Copies are matched to shares by copy key and by the connection's unique
 * name. The queued task waits until a share exists and its event is set, then passes the shared
 * rows, the columns map and the unique name to RefactorResultSet to fill a private result. Static
 * version counters and a violation table, keyed by copy key, unique name and violation key, record
 * on Close the version reached.
 */
using Amazon.Athena;
using Amazon.Athena.Model;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Athena
{
    public class SolderaEC2CopyClient : SolderaEC2ClientBase
    {
        public static readonly Dictionary<String, Dictionary<String, VersionReset>> VersionReset
            = new Dictionary<string, Dictionary<string, VersionReset>>();
        private static readonly Dictionary<String, Dictionary<String, ResultSet>> ResultSetShareFresh
            = new Dictionary<string, Dictionary<string, ResultSet>>();
        private static readonly Dictionary<String, Dictionary<String, ManualResetEvent>> ResultSetShareEvent
            = new Dictionary<String, Dictionary<String, ManualResetEvent>>();
        private static readonly Dictionary<String, Dictionary<String, int>> VersionSet
            = new Dictionary<String, Dictionary<String, int>>();
        private static readonly Dictionary<String, Dictionary<String, Dictionary<String, int>>> violation
            = new Dictionary<String, Dictionary<String, Dictionary<String, int>>>();

        /// <summary>
        /// Each closed SolderaEC2ShareClient&lt;T&gt; type has its own static dictionaries, so
        /// these entries alias the exact objects the share clients fill; any copyKey outside these
        /// three makes the indexers throw KeyNotFoundException.
        /// </summary>
        static SolderaEC2CopyClient()
        {
            ResultSetShareFresh.Add("Instances", SolderaEC2ShareClient<SolderaEC2InstanceClient>.ResultSetShareFresh);
            ResultSetShareEvent.Add("Instances", SolderaEC2ShareClient<SolderaEC2InstanceClient>.ResultSetShareEvent);
            VersionSet.Add("Instances", SolderaEC2ShareClient<SolderaEC2InstanceClient>.Version);

            ResultSetShareFresh.Add("Images", SolderaEC2ShareClient<SolderaEC2ImageClient>.ResultSetShareFresh);
            ResultSetShareEvent.Add("Images", SolderaEC2ShareClient<SolderaEC2ImageClient>.ResultSetShareEvent);
            VersionSet.Add("Images", SolderaEC2ShareClient<SolderaEC2ImageClient>.Version);

            ResultSetShareFresh.Add("Volumes", SolderaEC2ShareClient<SolderaEC2VolumeClient>.ResultSetShareFresh);
            ResultSetShareEvent.Add("Volumes", SolderaEC2ShareClient<SolderaEC2VolumeClient>.ResultSetShareEvent);
            VersionSet.Add("Volumes", SolderaEC2ShareClient<SolderaEC2VolumeClient>.Version);
        }

        /// <summary>
        /// Not thread-safe by itself; callers lock the dictionary first. The first call for a key
        /// yields 1, and each later call adds one.
        /// </summary>
        public static void StartCheckVersion(Dictionary<String, int> version, String uniqueRequest)
        {
            if (!version.ContainsKey(uniqueRequest))
            {
                version.Add(uniqueRequest, 0);
            }
            version[uniqueRequest]++;
        }

        public static VersionReset GetVersionReset(String copyKey, String uniqueRequest)
        {
            // Creates on demand one VersionReset per copy key and unique name, so all copies of
            // the same pair lock the same object; the lookup after the lock returns that instance.
            lock (VersionReset)
            {
                if (!VersionReset.ContainsKey(copyKey))
                {
                    VersionReset.Add(copyKey, new Dictionary<String, VersionReset>());
                }
                Dictionary<String, VersionReset> resets = VersionReset[copyKey];
                if (!resets.ContainsKey(uniqueRequest))
                {
                    resets.Add(uniqueRequest, new VersionReset());
                }
            }

            return VersionReset[copyKey][uniqueRequest];
        }

        private String commandSource;
        private String uniqueRequest;
        //Instances.Imags.Volumes
        private String copyKey;
        private String violationKey;
        private Dictionary<String, SolderaColumn> columns;

        public SolderaEC2CopyClient(Ec2ApiConnection _Ec2ApiConnection, Dictionary<String, SolderaColumn> columns, String commandSource, String copyKey, String violationKey)
            : base(_Ec2ApiConnection)
        {
            this.commandSource = commandSource;
            // This must equal the unique name the share client computed from its host's
            // connection, or the copy never finds the share.
            this.uniqueRequest = _Ec2ApiConnection.GetUniqueName();
            this.copyKey = copyKey;
            this.violationKey = violationKey;
            this.columns = columns;
        }

        private void StartCheckVersion()
        {
            StartCheckVersion(VersionSet[copyKey], uniqueRequest);
        }

        public override String GetAWSResultsResponse(GetQueryResultsRequest request)
        {
            String queryExecutionId = request.QueryExecutionId;
            // Only the fixed ID from SubmitAWSQuery is accepted; a NextToken, if given, becomes
            // the key instead.
            if (!"StartQueryExecutionRequest".Equals(queryExecutionId))
            {
                throw new Exception("SolderaEC2CopyClient should only drive with StartQueryExecutionRequest");
            }
            if (!String.IsNullOrEmpty(request.NextToken))
            {
                queryExecutionId = request.NextToken;
            }
            // Repeat calls reuse the queued task, so one request runs the copy only once.
            if (requests.ContainsKey(queryExecutionId))
            {
                return queryExecutionId;
            }
            // A null token tells the caller there is no further page.
            tokens.Add(queryExecutionId, null);

            // The task is created unstarted; WaitForQueryToComplete starts it and bounds how long
            // the caller waits.
            requests.Add(queryExecutionId, new Task(() =>
            {
                VersionReset reset = GetVersionReset(copyKey, uniqueRequest);
                lock (reset)
                {
                    // Holding the reset lock makes copies of one pair poll in turn; 0.2 minutes is
                    // 12 seconds between checks.
                    while (!ResultSetShareEvent[copyKey].ContainsKey(uniqueRequest))
                    {
                        SOLDERALogger.DEFAULT.Warn("share is not available, wait for next 30s. " + copyKey + "," + uniqueRequest + ".\r\n" + DisplayName);
                        Thread.Sleep(TimeSpan.FromMinutes(0.2));
                    }
                }
                lock (violation)
                {
                    StartCheckViolation();
                }
                // Blocks until the share client's Close sets the event; the event stays set until
                // the next share client for this unique name resets it.
                ResultSetShareEvent[copyKey][uniqueRequest].WaitOne();
                ResultSet result = new ResultSet();
                resultSet.Add(queryExecutionId, result);
                RefactorResultSet(ResultSetShareFresh[copyKey][uniqueRequest], result, columns, uniqueRequest);
            }));
            return queryExecutionId;
        }

        private void StartCheckViolation()
        {
            if (!violation.ContainsKey(copyKey))
            {
                violation.Add(copyKey, new Dictionary<string, Dictionary<string, int>>());
            }
            if (!violation[copyKey].ContainsKey(uniqueRequest))
            {
                violation[copyKey].Add(uniqueRequest, new Dictionary<string, int>());
            }
            if (!violation[copyKey][uniqueRequest].ContainsKey(violationKey))
            {
                violation[copyKey][uniqueRequest].Add(violationKey, 0);
            }
        }

        /// <summary>
        /// Bumps the shared version under the same dictionary object the share client locks, then
        /// records it for this violation key; after one share construction the version is 1, so
        /// this Close stores 2.
        /// </summary>
        public override void Close()
        {
            lock (violation)
            {
                StartCheckViolation();
                lock (VersionSet[copyKey])
                {
                    StartCheckVersion();
                    violation[copyKey][uniqueRequest][violationKey] = VersionSet[copyKey][uniqueRequest];
                }
            }
        }
    }
}
