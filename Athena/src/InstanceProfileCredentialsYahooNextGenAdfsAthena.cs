/*
 * Runs Athena queries through SolderaAthenaClient, which wraps one AthenaConnection.
 * SubmitAWSQuery builds a StartQueryExecution request from the connection's default database,
 * output location and optional KMS settings, and returns the execution id. WaitForQueryToComplete
 * and the GetQueryResults methods take that id. AthenaAccessKeyIDConnection keeps access-key
 * credentials; its Connect builds the AmazonAthenaClient, stores it on the connection and hands
 * the connection to a new SolderaAthenaClient, so Connect must run before any wrapper method reads
 * AWSAthenaClient. Every failing AWS call is rethrown as a plain Exception carrying the thread id
 * and the client's hash code, with the original kept as InnerException. VersionReset,
 * ActiveDirectoryConfig and CustomSSOLDAPConfig are plain holders of settings.
 */
using Amazon.Athena;
using Amazon.EC2;
using Amazon.Runtime;
using SOLDERALog;
using torsatra.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.Athena.Model;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;

namespace Athena
{
    /// <summary>
    /// Every AWS call reads athenaConnection.AWSAthenaClient at the moment of the call, so a later
    /// Connect on the same connection changes the client that this wrapper uses.
    /// </summary>
    public class SolderaAthenaClient : ISolderaAWSClient                      // Class for Athena Client
    {
        /// <summary>
        /// Set only by the constructor and never checked for null, so a null connection surfaces as
        /// a NullReferenceException on the first member that touches it.
        /// </summary>
        private AthenaConnection athenaConnection;
        /// <summary>
        /// Returns the same connection object, typed as SolderaDescribeConnection, so callers can
        /// read its names without a second reference.
        /// </summary>
        public SolderaDescribeConnection GetDescribeConnection()
        {
            return athenaConnection;
        }

        public string DisplayName { get; set; }

        public SolderaAthenaClient(AthenaConnection conn)
        {
            this.athenaConnection = conn;
        }

        // returns athena internal client
        public Object AmazonClient
        {
            get
            {
                return athenaConnection.AWSAthenaClient;
            }
        }

        // Query on the athena client
        public string SubmitAWSQuery(string query)
        {
            // Database name and output location must be non-empty and the region endpoint
            // non-null, otherwise this throws before any request is built or sent.
            if (string.IsNullOrEmpty(athenaConnection.DefaultDatabasename) || string.IsNullOrEmpty(athenaConnection.OutputS3BucketName) || (athenaConnection.BucketRegionEndpoint == null))
            {
                throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Athena Default database name and bucket name cannot be null. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],");
            }

            SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Query: [{0}], Default DB: [{1}], Output Bucket [{2}]. using AWSAthenaClient [HashCode={3}]," , query, athenaConnection.DefaultDatabasename, athenaConnection.OutputS3BucketName, athenaConnection.AWSAthenaClient.GetHashCode());

            // Athena resolves table names that have no database prefix against this database.
            QueryExecutionContext context = new QueryExecutionContext();
            context.Database = athenaConnection.DefaultDatabasename;

            ResultConfiguration result = new ResultConfiguration();
            // Athena writes the result files of the query to this location.
            result.OutputLocation = athenaConnection.OutputS3BucketName;

            StartQueryExecutionRequest request = new StartQueryExecutionRequest();

            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], [KMSEncryptionOption:" + athenaConnection.KMSEncryptionOption + "]");      
     
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], [KMSKeyID:" + EncryptUtil.SafeEncode( athenaConnection.KMSKeyID) + "]");
            // Encryption is configured only when both the option and the key ID are non-empty; for
            // example option "SSE_S3" with an empty key ID sends no EncryptionConfiguration and
            // only logs the Info line below.
            if (!string.IsNullOrEmpty(athenaConnection.KMSEncryptionOption) && !string.IsNullOrEmpty( athenaConnection.KMSKeyID) )
            {
                SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Attempting to set Encryption option: [{0}]. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "]," , athenaConnection.KMSKeyID);
                result.EncryptionConfiguration = new EncryptionConfiguration();
                result.EncryptionConfiguration.KmsKey = athenaConnection.KMSKeyID;
                SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Encryption key ID is set: [{0}]. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "]," , athenaConnection.KMSKeyID);
                // The match is exact and case-sensitive, so "sse_kms" hits the default branch and
                // throws before StartQueryExecution; the KmsKey set above stays on the
                // configuration whichever of the three options is chosen.
                switch (athenaConnection.KMSEncryptionOption)
                {
                    case "CSE_KMS":
                        result.EncryptionConfiguration.EncryptionOption = EncryptionOption.CSE_KMS;
                        break;
                    case "SSE_KMS":
                        result.EncryptionConfiguration.EncryptionOption = EncryptionOption.SSE_KMS;
                        break;
                    case "SSE_S3":
                        result.EncryptionConfiguration.EncryptionOption = EncryptionOption.SSE_S3;
                        break;
                    default:
                        throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Unsupported KMS encryption type: [" + athenaConnection.KMSEncryptionOption + "], using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],");
                }
                SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Encryption option in use: [{0}]. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "]," , athenaConnection.KMSEncryptionOption);
            }
            else
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Info("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Not using KMS Encryption option, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],");
            }
            request.QueryString = query;
            request.QueryExecutionContext = context;
            request.ResultConfiguration = result;

            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], StartQueryExecution, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],");
            // Any exception from the SDK call is wrapped, keeping it as InnerException, so callers
            // see one exception type here.
            try
            {
                var response = athenaConnection.AWSAthenaClient.StartQueryExecution(request);
                return response.QueryExecutionId;
            }
            catch (Exception queryException)
            {
                throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when StartQueryExecution, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "]," , queryException);
            }
        }

        // Wait for query instance to run to succeeded state
        public void WaitForQueryToComplete(string queryExecutionId, int sleepTimeInMs)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.Info("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Wait for query to complete. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]\r\n" + this.DisplayName);

            GetQueryExecutionRequest request = new GetQueryExecutionRequest();
            request.QueryExecutionId = queryExecutionId;
            // Holds the last logged state; starting empty means the first poll always counts as a
            // change.
            string state = "";
            bool isQueryStillRunning = true;

            while (isQueryStillRunning)
            {
                GetQueryExecutionResponse response;
                try
                {
                    response = athenaConnection.AWSAthenaClient.GetQueryExecution(request);
                }
                catch (Exception ex)
                {
                    throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when GetQueryExecution using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]", ex);
                }

                // States are compared as strings of the SDK enum values.
                string _state = response.QueryExecution.Status.State.ToString();
                if (_state.Equals(QueryExecutionState.FAILED.ToString()))
                {
                    throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Query Failed to run with Error Message: " + response.QueryExecution.Status.StateChangeReason + ", using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]");
                }
                else if (_state.Equals(QueryExecutionState.CANCELLED.ToString()))
                {
                    throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Query was cancelled. using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]");
                }
                else if (_state.Equals(QueryExecutionState.SUCCEEDED.ToString()))
                {
                    isQueryStillRunning = false;
                }

                if (state != _state)
                {
                    state = _state;
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Current Status of query " + queryExecutionId + " is: " + state.ToLower() + ", using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]\r\n" + this.DisplayName);
                }
                else
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Current Status of query " + queryExecutionId + " is: " + state.ToLower() + ", using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]\r\n" + this.DisplayName);
                }
                // Also runs after SUCCEEDED, so returning is delayed by one full sleep.
                System.Threading.Thread.Sleep(sleepTimeInMs);
            }
        }

        // Get ResultSet for passed query
        public ResultSet GetQueryResults(string queryExecutionId)
        {

            SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Get Query Result response for ID: {0}, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],\r\n" + this.DisplayName, queryExecutionId);

            var request = new GetQueryResultsRequest();
            request.QueryExecutionId = queryExecutionId;
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]");
            try
            {
                var response = athenaConnection.AWSAthenaClient.GetQueryResults(request);
                return response.ResultSet;
            }
            catch (Exception ex)
            {
                 throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]", ex);
            }
        }

        // Gets query response of single query.
        public GetQueryResultsResponse GetQueryResultsResponse(string queryExecutionId)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Get Query Result response for ID: {0}, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],\r\n" + DisplayName, queryExecutionId);

            var request = new GetQueryResultsRequest {QueryExecutionId = queryExecutionId};
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]");
            try
            {
                return athenaConnection.AWSAthenaClient.GetQueryResults(request);
            }
            catch (Exception ex)
            {
                throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]", ex);
            }
            
        }

        // Executes the passed request, which may carry a next token for paged results,
        // and returns the generated response
        public GetQueryResultsResponse GetQueryResultsResponse(GetQueryResultsRequest getQueryResultsRequest)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], GetQueryResultsResponse, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + getQueryResultsRequest.QueryExecutionId + "],[NextToken=" + getQueryResultsRequest.NextToken + "]");
            try
            {
                return athenaConnection.AWSAthenaClient.GetQueryResults(getQueryResultsRequest);
            }
            catch (Exception ex)
            {
                throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + getQueryResultsRequest.QueryExecutionId + "],[NextToken=" + getQueryResultsRequest.NextToken + "]", ex);
            }

        }


        /// <summary>
        /// Fetches the first page again and returns only its NextToken, discarding the rows; no
        /// token comes back when the first page holds all results.
        /// </summary>
        public string GetQueryResultToken(string queryExecutionId)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Get Query Result Token for ID: {0}, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],\r\n" + DisplayName, queryExecutionId);

            var request = new GetQueryResultsRequest();
            request.QueryExecutionId = queryExecutionId;
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]");
            try
            {
                var response = athenaConnection.AWSAthenaClient.GetQueryResults(request);
                return response.NextToken;
            }
            catch (Exception ex)
            {
                throw new Exception("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Error when GetQueryResults, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],[QueryExecutionId=" + queryExecutionId + "]", ex);
            }
        }

        /// <summary>
        /// Only logs; neither the Athena client nor the connection is disposed here, and disposal
        /// belongs to the connection's Dispose.
        /// </summary>
        public void Close()
        {
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], SolderaAthenaClient close, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],");
        }
    }

    /// <summary>
    /// Class for AccessKeyId connections
    /// </summary>
    public class AthenaAccessKeyIDConnection : AthenaConnection, IAthenaConnection
    {
        /// <summary>
        /// Replaced by the constructor argument, which may be null; it is used in log lines,
        /// GetUniqueName and GetDisplayName.
        /// </summary>
        public readonly string awsAccessKeyID = string.Empty;
        /// <summary>
        /// The secret reaches only the AmazonAthenaClient constructor; Connect logs asterisks in
        /// its place and neither name method includes it.
        /// </summary>
        readonly string awsSecretAccessKey = string.Empty;

        /// <summary>
        /// The KMS option is stored only when kmsKeyID is non-empty, and is not validated here;
        /// SubmitAWSQuery's switch checks it. For example kmsKeyID null with option "SSE_S3" stores
        /// neither. Region, database and output bucket are not set here and must be set on the
        /// connection before Connect and SubmitAWSQuery.
        /// </summary>
        public AthenaAccessKeyIDConnection(String accessKeyID, String secretAccessKey, String kmsKeyID = null,
            string kmsEncryptionOption = null)
        {
            awsAccessKeyID = accessKeyID;
            awsSecretAccessKey = secretAccessKey;
            if (!string.IsNullOrEmpty(kmsKeyID))
            {
                this.KMSEncryptionOption = kmsEncryptionOption;
                this.KMSKeyID = kmsKeyID;
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Athena encryption is configured: {0}", this.KMSEncryptionOption); 
            }
        }

        /// <summary>
        /// Creates the Athena Client Connection to AWS. You have to specify region in AWS Connector while using keyID approach 
        /// </summary>
        /// <returns></returns>
        public SolderaAthenaClient Connect()
        {
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], Connecting to AWS using access key ID {0} and secret Access Key {1}...\r\n" + GetDisplayName(), awsAccessKeyID, "*********");
          
            AWSAthenaClient = new AmazonAthenaClient(awsAccessKeyID, awsSecretAccessKey, BucketRegionEndpoint);

            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + System.Threading.Thread.CurrentThread.ManagedThreadId + "], AmazonAthenaClient created [HashCode=" + AWSAthenaClient.GetHashCode() + "],");

            return new SolderaAthenaClient(this) { DisplayName = GetDisplayName() };
        }
        /// <summary>
        /// Joins four short names with "|" in the order region, key ID, KMS option, encoded KMS key
        /// ID; the secret is not part of it, so two connections that differ only in secret get the
        /// same name.
        /// </summary>
        public override string GetUniqueName()//overriden by class
        {
            return string.Join("|", new[] { 
                                SolderaDescribeConnection.GetShortName(BucketRegion), 
                                SolderaDescribeConnection.GetShortName(awsAccessKeyID), 
                                SolderaDescribeConnection.GetShortName(KMSEncryptionOption), 
                                SolderaDescribeConnection.GetShortName(EncryptUtil.SafeEncode(KMSKeyID)) 
            });
        }
        /// <summary>
        /// Builds text of the form "Region:x,KeyID:y,KMSEncryptionOption:z,KMSKeyID:w", where the
        /// KMS key ID passes through EncryptUtil.SafeEncode before shortening.
        /// </summary>
        public override string GetDisplayName()//overriden by class
        {
            var separator = ",";
            var dict = new Dictionary<string, string>
                {
                    {"Region", SolderaDescribeConnection.GetShortName(BucketRegion)},
                    {"KeyID", SolderaDescribeConnection.GetShortName(awsAccessKeyID)},
                    {"KMSEncryptionOption", SolderaDescribeConnection.GetShortName(KMSEncryptionOption)},
                    {"KMSKeyID", SolderaDescribeConnection.GetShortName(EncryptUtil.SafeEncode(KMSKeyID))}
                };
            return String.Join(separator, dict.Select(i => i.Key + ":" + i.Value));

        }
        /// <summary>
        /// Does nothing, so the AmazonAthenaClient created by Connect is left to the garbage
        /// collector.
        /// </summary>
        public override void Dispose()
        {
            //nothing to do;
        }
    }

    /// <summary>
    /// Holds a version number, its date and an expiry span; nothing in this code reads them.
    /// </summary>
    public class VersionReset
    {
        public int Version { get; set; }
        public DateTime VersionDate { get; set; }
        public TimeSpan VersionExpire { get; set; }
        public VersionReset()
        {
            // 1.1 minutes is 66 seconds.
            this.VersionExpire = TimeSpan.FromMinutes(1.1);
        }
    }

    /// <summary>
    /// A mutable struct: setting RoleARN, PrincipalARN, LoginPassword or KMSEncryptionOption on a
    /// copy leaves the original unchanged. A default instance has every field null, so
    /// UseKMSKeyEncryption is false and KMSEncryptionOption is null.
    /// </summary>
    public struct ActiveDirectoryConfig
    {
        string activeDirectoryURL;
        string loginUserName;
        string loginPassword;
        string roleARN;
        string principalARN;
        string httpProxy;
        string kmsKeyID;
        string kmsEncryptionOption;

        /// <summary>
        /// keyOption is written straight to the field, so the three-value check in the
        /// KMSEncryptionOption setter applies only to later assignments.
        /// </summary>
        public ActiveDirectoryConfig
        (
            string url,
            string name,
            string pwd,
            string roleARN,
            string principalARN,
            string proxy = null,
            string keyID = null,
            string keyOption = "SSE_KMS")
        {
            activeDirectoryURL = url;
            loginUserName = name;
            loginPassword = pwd;
            this.roleARN = roleARN;
            this.principalARN = principalARN;
            httpProxy = proxy;
            kmsKeyID = keyID;
            kmsEncryptionOption = keyOption;
        }

        public string ActiveDirectoryURL { get { return this.activeDirectoryURL; } }
        public string LoginUserName { get { return this.loginUserName; } }
        public string LoginPassword 
        { 
            get { return this.loginPassword; } 
            set { this.loginPassword = value; } 
        }
        public string RoleARN 
        {
            get { return roleARN; }
            set { roleARN = value; }
        }
        public string PrincipalARN
        {
            get { return principalARN; }
            set { principalARN = value; }
        }
        public string HttpProxy { get { return this.httpProxy; } }
        /// <summary>
        /// True for any non-null key ID, including an empty string, whereas SubmitAWSQuery requires
        /// a non-empty key before it encrypts.
        /// </summary>
        public bool UseKMSKeyEncryption
        {
            get
            {
                if (kmsKeyID == null)
                {
                    return false;
                }
                return true;
            }
        }
        public string KMSKeyID { get { return this.kmsKeyID; } }

        public string KMSEncryptionOption
        {
            get { return this.kmsEncryptionOption; }
            set 
            {
                // Exact, case-sensitive match against the three names; null is rejected too.
                if (!(value == "CSE_KMS" || value == "SSE_KMS" || value == "SSE_S3"))
                {
                    throw new Exception("Invalid value of KMS option");
                }
                this.kmsEncryptionOption = value; 
            }
        }
    }

    /// <summary>
    /// Labels fall back to "UserName" and "Password" at read time when null, empty or whitespace,
    /// so a default instance still yields both labels, while TargetURL is returned as given and may
    /// be null.
    /// </summary>
    public struct CustomSSOLDAPConfig
    { 
        private const string DEFAULT_LDAP_USERNAME_LABEL = "UserName";
        private const string DEFAULT_LDAP_PASSWORD_LABEL = "Password";
        string usernameLabel;
        string passwordLabel;
        string redirectTarget;

        public CustomSSOLDAPConfig(string usernameLabel, string pwdLabel, string target)
        {
            this.usernameLabel = (usernameLabel);
            this.passwordLabel = (pwdLabel);
            this.redirectTarget = (target);
        }

        public string UsernameLabel
        {
            get { return string.IsNullOrWhiteSpace(usernameLabel) ? DEFAULT_LDAP_USERNAME_LABEL : usernameLabel; }
        }

        public string PasswordLabel
        {
            get { return string.IsNullOrWhiteSpace(passwordLabel) ? DEFAULT_LDAP_PASSWORD_LABEL : passwordLabel; }
        }

        public string TargetURL
        {
            get { return this.redirectTarget; }
        }
    }
}
