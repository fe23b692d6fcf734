/*
 * Adapts Amazon Athena and EC2 API clients to the DbConnection shape. All configuration comes from
 * a Settings dictionary with lowercase keys, which must be assigned before Open. Open picks a
 * factory by the "client" setting, which builds an Athena or EC2 connection authenticated by
 * access key or by AD credentials. It then runs a probe query or dry-run requests to check access
 * before reporting Open. AD credentials are cached in a shared dictionary reached through
 * connectionConfig, keyed by URL, user, role and principal, and guarded by locking that
 * dictionary. After a failure, ReloadClient drops a stale cached entry and builds a replacement
 * client before closing the old one.
 */
using Amazon.Runtime;
using Athena;
using torsatra.Common.DTO.Jober.DataSource;
using TellaRoLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaExecConnection : DbConnection
    {
        /// <summary>
        /// Only stored and returned by ConnectionString; nothing here parses it, and all
        /// configuration is read from settings instead.
        /// </summary>
        private string connectionString = null;
        /// <summary>
        /// Its AthenaConnection.ConnectionConfig holds the SessionAWSCredentialsShared dictionary,
        /// which serves both as the AD credential cache and as the lock object guarding it.
        /// </summary>
        private AthenaExecConnectionConfig connectionConfig = new AthenaExecConnectionConfig();
        /// <summary>
        /// Set only by FactorAthenaClient, and Close disposes it together with its AWSAthenaClient;
        /// it stays null when the EC2 factory is used.
        /// </summary>
        private Athena.AthenaConnection athenaConnection = null;
        /// <summary>
        /// The client built by FactorAmazonClient; Open builds it only when it is null,
        /// ReloadClient replaces it and Close clears it.
        /// </summary>
        private ISolderaAWSClient amazonClient = null;
        /// <summary>
        /// Every lookup lowercases the key first, e.g. "Client".ToLower(), so the dictionary is
        /// expected to hold lowercase keys; FactorAthenaClient also writes the parsed database
        /// entries back into it.
        /// </summary>
        private Dictionary<string, string> settings;
        /// <summary>
        /// Open and ReloadClient move it from Closed to Connecting to Open; Close resets it to
        /// Closed.
        /// </summary>
        private ConnectionState state = ConnectionState.Closed;

        /// <summary>
        /// Aligment with TSql.ADO.SolderaExecConnection.ConnectionString
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        /// <summary>
        /// Expose ConnectionConfig to SolderaExecCommand
        /// </summary>
        public AthenaExecConnectionConfig ConnectionConfig
        {
            get { return connectionConfig; }
        }
        /// <summary>
        /// Remove ADCredentials in memory.
        /// Only is invoked when domain user or Api user update credential.
        /// </summary>
        public void RemoveShareADCredentials(Exception ex)
        {
            // ApiInId/PrincipalARN is an ADCrenetiale
            // Only remove SessionAWSCredentail which Keep by ADCredentials.
            if (settings["ApiInAuthType".ToLower()] != APIAuthTypeOptions.AD.ToString())
            {
                // Access-key connections keep no shared entry, so there is nothing to drop; the
                // auth type is compared case-sensitively with the enum name, and a missing
                // apiinauthtype key makes the indexer throw.
                return;
            }

            bool hasError = false;
            if (ex != null)
            {
                hasError = true;
            }

            if (!hasError)
            {
                // A null exception means there was no failure, so the cached entry is kept.
                return;
            }

            var _uniqueName = GetADCredentialsUniqueName();
            var t_adCredentialsShared = connectionConfig.AthenaConnection.ConnectionConfig.SessionAWSCredentialsShared;
            lock (t_adCredentialsShared)
            {
                // An entry younger than one minute is kept even after a failure. For example, an
                // entry created 40 seconds ago survives, but one created 90 seconds ago is
                // removed. Other connections sharing the same key then build fresh credentials on
                // their next StartShareADCredentials call.
                if (t_adCredentialsShared.ContainsKey(_uniqueName) && TimeSpan.FromMinutes(1) < DateTime.Now - t_adCredentialsShared[_uniqueName].Item3)
                {
                    var old = t_adCredentialsShared[_uniqueName];
                    // The ADCredentials object is disposed before its entry leaves the cache, so
                    // nothing reachable from the dictionary still refers to it.
                    old.Item1.Dispose();
                    t_adCredentialsShared.Remove(_uniqueName);
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ADCredentials is removed from share.\r\n" + old.Item1.DisplayName);
                }
                else
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ADCredentials is empty from share.");
                }
            }
        }
        /// <summary>
        /// Keeps only the settings whose key starts with "tellaro_", "sso_" or "kms_". The prefixes
        /// are lowercased to match the lowercase keys, and the values are the same strings as in
        /// settings.
        /// </summary>
        private Dictionary<string, string> FactorSettingsExtensions()
        {
            return settings.Keys.Where(i => new[] { "TellaRo_", "SSO_", "KMS_" }.Any(prefix => i.StartsWith(prefix.ToLower())))
                .ToDictionary(i => i, i => settings[i]);
        }
        /// <summary>
        /// unique name of t_adCredentialsShared
        /// </summary>
        private void StartShareADCredentials(out string uniqueName, out Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>> _SessionAWSCredentialsShared)
        {
            // Returns the cache key and the shared dictionary through out parameters, and
            // guarantees on return that the dictionary holds an entry for that key; callers index
            // it directly afterwards.
            uniqueName = GetADCredentialsUniqueName();
            _SessionAWSCredentialsShared = connectionConfig.AthenaConnection.ConnectionConfig.SessionAWSCredentialsShared;
            // The check and the insert happen under one lock, so two threads with the same key
            // cannot both build credentials. The lock is also held while Connect runs, so other
            // threads using this dictionary wait for it.
            lock (_SessionAWSCredentialsShared)
            {
                if (!_SessionAWSCredentialsShared.ContainsKey(uniqueName))
                {
                    var tmp = FactorADCredentials();
                    // The tuple holds the AD credentials, the session credentials returned by
                    // Connect, and the creation time that RemoveShareADCredentials uses for its
                    // one-minute rule. If FactorADCredentials or Connect throws, nothing is
                    // stored.
                    var t = new Tuple<ADCredentials, SessionAWSCredentials, DateTime>(tmp, tmp.Connect(), DateTime.Now);
                    _SessionAWSCredentialsShared[uniqueName] = t;
                    SOLDERALog.SOLDERALogger.DEFAULT.Info("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ADCredentials share renew, as connection information is changed in same thread/scope, or it is a new one.\r\n" + uniqueName);

                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ADCredentials is declare for share.\r\n" + uniqueName);
                }
                else
                {
                    // An existing entry is reused whatever its age; only RemoveShareADCredentials
                    // evicts it.
                    var cred = _SessionAWSCredentialsShared[uniqueName];
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ADCredentials is reused from share.\r\n" + uniqueName);
                }
            }
        }
        /// <summary>
        /// Builds ADCredentials from settings. The SSO and TellaRo option groups are optional, each
        /// switched on by its own flag, while the AD_ settings are always read.
        /// </summary>
        private ADCredentials FactorADCredentials()
        {
            var extensions = FactorSettingsExtensions();
            CustomSSOLDAPConfig? customSSOConfig =
                null;
            TellaRoConfig? tellaRoConfig =
                null;

            var flagSettingNames = new[] { "SSO_SettingsOn", "TellaRo_SettingsOn" };
            // Collects the names of flags whose value is neither "true" nor "false", ignoring
            // case. For example, SSO_SettingsOn=yes makes this array ["SSO_SettingsOn"], and the
            // call fails with that name in the message.
            var invalidFlagSettings = flagSettingNames.ToDictionary((i) => i, (i) => SolderaDescribeConnection.TryGetConnSetting(extensions, i)).Where(i => !i.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !i.Value.Equals("false", StringComparison.InvariantCultureIgnoreCase)).Select(i => i.Key).ToArray();
            if (invalidFlagSettings.Any())
            {
                var message = "Settings of " + string.Join(", ", invalidFlagSettings) + " can only has value = (true|false)";
                SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                throw new Exception(message);
            }
            // With SSO on, the user name, password and target are all required.
            if (SolderaDescribeConnection.TryGetConnSetting(extensions, "SSO_SettingsOn").Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                customSSOConfig = new CustomSSOLDAPConfig(SolderaDescribeConnection.RequireConnSetting(extensions, "SSO_UserName"), SolderaDescribeConnection.RequireConnSetting(extensions, "SSO_Password"), SolderaDescribeConnection.RequireConnSetting(extensions, "SSO_Target"));
            }

            if (SolderaDescribeConnection.TryGetConnSetting(extensions, "TellaRo_SettingsOn").Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                // TellaRo takes its user from AD_Username in the full settings, and everything
                // else from the tellaro_ group.
                tellaRoConfig =
                    new TellaRoConfig(
                    SolderaDescribeConnection.RequireConnSetting(extensions, "TellaRo_Safe")
                    , SolderaDescribeConnection.RequireConnSetting(settings, "AD_Username")
                    , SolderaDescribeConnection.RequireConnSetting(extensions, "TellaRo_CredFilePath")
                    , SolderaDescribeConnection.RequireConnSetting(extensions, "TellaRo_AppID")
                    , SolderaDescribeConnection.RequireConnSetting(extensions, "TellaRo_Folder"));
            }

            // A password and TellaRo exclude each other. TellaRo on with a non-empty AD_Password
            // throws here, and TellaRo off makes AD_Password required below, so exactly one of
            // them supplies the secret.
            if (tellaRoConfig != null && !string.IsNullOrEmpty(SolderaDescribeConnection.TryGetConnSetting(settings, "AD_Password")))
            {
                var message = "You can either set AD_Password value or flag TellaRo_SettingsOn is true";
                SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                throw new Exception(message);
            }
            // URL, user name, role ARN and principal ARN are required, while the proxy and KMS
            // values are optional.
            var config = new ActiveDirectoryConfig(SolderaDescribeConnection.RequireConnSetting(settings, "AD_Url"),
                    SolderaDescribeConnection.RequireConnSetting(settings, "AD_Username"),
                    tellaRoConfig == null ? SolderaDescribeConnection.RequireConnSetting(settings, "AD_Password") : null,
                    SolderaDescribeConnection.RequireConnSetting(settings, "AD_RoleARN"),
                    SolderaDescribeConnection.RequireConnSetting(settings, "AD_PrincipalARN"),
                    SolderaDescribeConnection.TryGetConnSetting(settings, "AD_HttpProxy"),
                    SolderaDescribeConnection.TryGetConnSetting(extensions, "KMS_KeyID"),
                    SolderaDescribeConnection.TryGetConnSetting(extensions, "KMS_EncryptionOption")
                );
            return new ADCredentials(config, tellaRoConfig, customSSOConfig);
        }
        #region ADCredentials
        /// <summary>
        /// This is not same with UniqueName, in case one API user assume different role.
        /// In this case, we should list AWSCredentials, and who assume that.
        /// </summary>
        private string GetADCredentialsUniqueName()
        {
            var extensions = FactorSettingsExtensions();
            // The key joins URL, user name, role ARN and principal ARN with "|", e.g.
            // "u|alice|roleA|p". The same user assuming roleB gets "u|alice|roleB|p", which is a
            // separate cache entry.
            return string.Join("|", SolderaDescribeConnection.RequireConnSetting(settings, "AD_Url"), SolderaDescribeConnection.RequireConnSetting(settings, "AD_Username"), SolderaDescribeConnection.RequireConnSetting(settings, "AD_RoleARN"), SolderaDescribeConnection.RequireConnSetting(settings, "AD_PrincipalARN"));
        }
        #endregion
        /// <summary>
        /// Builds an Athena connection for the configured auth type, applies the database, output
        /// bucket and region settings, and returns the client produced by Connect.
        /// </summary>
        private SolderaAthenaClient FactorAthenaClient()
        {
            // A connection built by an earlier call on this instance is disposed first, because
            // the field is overwritten below.
            if (athenaConnection != null)
            {
                athenaConnection.Dispose();
            }
            var extensions = FactorSettingsExtensions();

            var amazonConnectionConfig =
                new AWSAthenaConfig(
                       SolderaDescribeConnection.TryGetConnSetting(extensions, "KMS_KeyID"),
                       SolderaDescribeConnection.TryGetConnSetting(extensions, "KMS_EncryptionOption")
                );
            athenaConnection = null;
            // The auth type is compared case-sensitively with the enum names; the key and the
            // secret may each be given under either of the two listed setting names.
            if (SolderaDescribeConnection.RequireConnSetting(settings, "ApiInAuthType") == APIAuthTypeOptions.AccessKey.ToString())
            {
                athenaConnection = new AthenaAccessKeyIDConnection(
                        SolderaDescribeConnection.RequireConnSetting(settings, new[] { "ApiInId", "AccessKeyID" }),
                        SolderaDescribeConnection.RequireConnSetting(settings, new[] { "ApiInKey", "SecretAccessKey" }),
                        amazonConnectionConfig.KMSKeyID,
                        amazonConnectionConfig.KMSEncryptionOption);
            }
            else if (SolderaDescribeConnection.RequireConnSetting(settings, "ApiInAuthType") == APIAuthTypeOptions.AD.ToString())
            {
                string uniqueName;
                Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>> _SessionAWSCredentialsShared;
                // Makes sure the shared dictionary holds the entry for this key, so the indexing
                // below finds it.
                StartShareADCredentials(out uniqueName, out _SessionAWSCredentialsShared);
                {
                    athenaConnection = new AthenaADConnection(
                            _SessionAWSCredentialsShared[uniqueName].Item1, // ADCredentials
                            _SessionAWSCredentialsShared[uniqueName].Item2, // SessionAWSCredentials
                            amazonConnectionConfig);
                }
            }
            else
            {
                // Any other auth type is logged and rejected with the list of accepted values.
                var message = "Value of ApiInAuthType should be one of: " + string.Join(", ", APIAuthTypeOptions.AccessKey.ToString(), APIAuthTypeOptions.AD.ToString()) + " .";
                SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                throw new Exception(message);
            }
            if (athenaConnection == null)
            {
                throw new NotSupportedException("Can not factory Athena Connection.");
            }
            #region Database
            // Database is a comma-separated list whose items are either "name" or "key=name", and
            // an item without "=" becomes the AthenaDatabase entry. For example,
            // "sales,Archive=old" writes athenadatabase=sales and archive=old into settings with
            // lowercased keys. Two items without "=" collide on the same key, and ToDictionary
            // throws.
            var athenaDatabaseNames = SolderaDescribeConnection.RequireConnSetting(settings, "Database").Split(',');
            var athenaDatabase = athenaDatabaseNames.Select(i => i.Split('=')).ToDictionary(i => i.Length > 1 ? i[0] : "AthenaDatabase", i => i.Length > 1 ? i[1] : i[0]);
            foreach (var k in athenaDatabase.Keys)
            {
                settings[k.ToLower()] = athenaDatabase[k];
            }
            // The default database comes from the athenadatabase entry. The list therefore needs
            // an unnamed item or an explicit AthenaDatabase=… item, unless settings already held
            // that key; otherwise the lookup throws KeyNotFoundException.
            athenaConnection.DefaultDatabasename = settings["AthenaDatabase".ToLower()];
            athenaConnection.OutputS3BucketName = SolderaDescribeConnection.RequireConnSetting(settings, "OutputS3BucketName");
            ((SolderaDescribeConnection)athenaConnection).BucketRegion = settings["Region".ToLower()];
            #endregion
            // Region is read with the plain indexer, so a missing region setting throws; Connect
            // is called only after all properties are set.
            return ((IAthenaConnection)athenaConnection).Connect();
        }
        #region ADCredentials
        /// <summary>
        /// Uses the same auth-type split as FactorAthenaClient, but for EC2 and with two separate
        /// ifs. Any other auth type leaves ec2dConnection null and ends in NotSupportedException
        /// rather than the message listing the options.
        /// </summary>
        private SolderaEC2Client FactorAmazonEC2Client()
        {
            Ec2ApiConnection ec2dConnection = null;
            if (SolderaDescribeConnection.RequireConnSetting(settings, "ApiInAuthType") == APIAuthTypeOptions.AccessKey.ToString())
            {
                var accessKeyID = SolderaDescribeConnection.RequireConnSetting(settings, new[] { "ApiInId", "AccessKeyID" });
                ec2dConnection = new Ec2ApiAccessKeyIDConnection(accessKeyID, SolderaDescribeConnection.RequireConnSetting(settings, new[] { "ApiInKey", "SecretAccessKey" }));
            }
            if (SolderaDescribeConnection.RequireConnSetting(settings, "ApiInAuthType") == APIAuthTypeOptions.AD.ToString())
            {
                string uniqueName;
                Dictionary<string, Tuple<ADCredentials, SessionAWSCredentials, DateTime>> _SessionAWSCredentialsShared;
                StartShareADCredentials(out uniqueName, out _SessionAWSCredentialsShared);
                {
                    ec2dConnection = new Ec2ApiADConnection(_SessionAWSCredentialsShared[uniqueName].Item1, _SessionAWSCredentialsShared[uniqueName].Item2);
                }
            }
            if (ec2dConnection == null)
            {
                throw new NotSupportedException("Can not factory EC2 Api Connection.");
            }
            ((SolderaDescribeConnection)ec2dConnection).BucketRegion = settings["Region".ToLower()];
            return ((IEc2ApiConnection)ec2dConnection).Connect();
        }
        #endregion
        private ISolderaAWSClient FactorAmazonClient()
        {
            // Dispatches on the client setting with an exact, case-sensitive match; any other
            // value, e.g. "athena", throws NotSupportedException.
            switch (settings["Client".ToLower()])
            {
                case "Athena":
                    return FactorAthenaClient();
                case "AmazonEC2":
                    return FactorAmazonEC2Client();
                default:
                    break;
            }
            throw new NotSupportedException();
        }
        /// <summary>
        /// The order matters: the stale shared entry is evicted first so the factory builds fresh
        /// AD credentials, and the new client is built before the old one is closed. If the factory
        /// throws, amazonClient still refers to the old client and state remains Connecting.
        /// </summary>
        public void ReloadClient(Exception ex)
        {
            RemoveShareADCredentials(ex);
            var oldClient = amazonClient;
            state = ConnectionState.Connecting;
            amazonClient = FactorAmazonClient();
            if (oldClient != null)
            {
                oldClient.Close();
                SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ReloadClient dropped [HashCode=" + oldClient.AmazonClient.GetHashCode() + "]");
            }
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "ReloadClient loaded [HashCode=" + amazonClient.AmazonClient.GetHashCode() + "]");
            state = ConnectionState.Open;
        }
        /// <summary>
        /// The command argument is not used; this overload forwards to ReloadClient(ex).
        /// </summary>
        public void ReloadClient(AthenaExecCommand command, Exception ex)
        {
            ReloadClient(ex);
        }
        public ISolderaAWSClient AmazonClient
        {
            get { return amazonClient; }
            set { amazonClient = value; }
        }
        /// <summary>
        /// Must be assigned before Open, ReloadClient or Database are used, because they index it
        /// directly.
        /// </summary>
        public Dictionary<string, string> Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        /// <summary>
        /// Just for S1_xxx.Open(), maybe need to have another wrapper class.
        /// </summary>
        public override string Database
        {
            get
            {
                // Returns the raw Database setting, which may be the whole comma-separated list
                // rather than the parsed default database.
                return settings["Database".ToLower()];
            }
        }
        public override ConnectionState State
        {
            get { return state; }
        }
        public override string DataSource
        {
            get { throw new NotImplementedException("DataSource Not Implemented"); }
        }
        public override string ServerVersion
        {
            get { throw new NotImplementedException("ServerVersion Not Implemented"); }
        }
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotImplementedException("ChangeDatabase Not Implemented");
        }
        public override void Close()
        {
            // Only the Athena connection is disposed. When the EC2 factory was used,
            // athenaConnection is null, so Close just marks the state Closed and amazonClient
            // stays assigned.
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "AthenaExecConnection close, using AWSAthenaClient [HashCode=" + (athenaConnection == null ? 0 : athenaConnection.AWSAthenaClient.GetHashCode()) + "],");
            if (athenaConnection != null)
            {
                try
                {
                    athenaConnection.AWSAthenaClient.Dispose();
                    athenaConnection.Dispose();
                    athenaConnection = null;
                    amazonClient = null;
                }
                catch (Exception ex)
                {
                    // The wrapper carries the client's hash code and the original exception;
                    // athenaConnection is still set here because it is cleared only after both
                    // Dispose calls succeed.
                    throw new Exception("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + "Error when Dispose, using AWSAthenaClient [HashCode=" + athenaConnection.AWSAthenaClient.GetHashCode() + "],", ex);
                }
            }
            state = ConnectionState.Closed;
        }
        /// <summary>
        /// Builds the client on first use, then checks access for the client type before setting
        /// Open; a failed check throws.
        /// </summary>
        public override void Open()
        {
            if (amazonClient == null)
            {
                amazonClient = FactorAmazonClient();
            }
            // With DEBUG_SkipOpenConn=1 the connection reports Open without any access check or
            // SolderaBuildin validation.
            if (settings.ContainsKey("DEBUG_SkipOpenConn".ToLower()) && settings["DEBUG_SkipOpenConn".ToLower()] == "1")
            {
                state = ConnectionState.Open;
                return;
            }
            state = ConnectionState.Connecting;
            #region Connect by Client type
            switch (settings["Client".ToLower()])
            {
                case "Athena":
                    #region Check Istance Connection
                    {
                        // https://docs.aws.amazon.com/systems-manager/latest/userguide/query-inventory-sql-resource-data-sync.html#inventory-query-examples
                        var execId = amazonClient.SubmitAWSQuery("SELECT instanceid FROM aws_instanceinformation limit 1");
                        try
                        {
                            // The probe query is given 2000 ms to complete, and any exception from
                            // the wait is handled in the catch below.
                            amazonClient.WaitForQueryToComplete(execId, (int)TimeSpan.FromSeconds(2).TotalMilliseconds);
                        }
                        catch (Exception ex)
                        {
                            //HIVE_METASTORE_ERROR: 
                            //Namespace 'abcd' not found
                            //.....(err_code: 1)
                            var ErrMsg = ex.Message;
                            // Extracts the name between "Namespace" and "not found". For example,
                            // "HIVE_METASTORE_ERROR: Namespace 'abcd' not found" yields "'abcd'"
                            // with the quotes kept, which goes into the database-not-found
                            // message. Both indexes must be greater than zero, so a message that
                            // starts with "Namespace" or lacks either word falls through.
                            var keyIdx = ErrMsg.IndexOf("Namespace");
                            if (0 < keyIdx)
                            {
                                ErrMsg = ErrMsg.Substring(keyIdx + "Namespace".Length);
                                keyIdx = ErrMsg.IndexOf("not found");
                            }
                            if (0 < keyIdx)
                            {
                                ErrMsg = ErrMsg.Substring(0, keyIdx);
                                ErrMsg = ErrMsg.Trim();
                                if (0 < ErrMsg.Length)
                                {
                                    throw new Exception(string.Format(I18N.Resource_en.AthenaDatabaseNotFound, ErrMsg), ex);
                                }
                            }

                            //AmazonServiceException: Signature expired: 20181121T205543Z is now earlier than 20181121T205748 (20181121T210248 - 5 min.). QueryString: ……………………..
                            if (AthenaConnection.SugguestRetryConnection(ex))
                            {
                                // For errors that AthenaConnection judges worth retrying, such as
                                // an expired signature, the client and the cached AD credentials
                                // are rebuilt before the failure is still thrown, so a later Open
                                // or command uses the new client.
                                ReloadClient(ex);
                            }
                            throw new Exception(string.Format(I18N.Resource_en.AthenaDatabaseConnectFail, settings["AthenaDatabase".ToLower()]), ex);
                        }
                    }
                    #endregion
                    break;
                case "AmazonEC2":
                    #region Check permission
                    try
                    {
                        {
                            // Each request is a DryRun, so EC2 only checks permission to describe
                            // instances, volumes and images without performing the calls.
                            var requires = new Amazon.EC2.AmazonEC2Request[] { new Amazon.EC2.Model.DescribeInstancesRequest { DryRun = true }, new Amazon.EC2.Model.DescribeVolumesRequest { DryRun = true }, new Amazon.EC2.Model.DescribeImagesRequest { DryRun = true } };
                            requires.All(i =>
                            {
                                lock (connMonitorObj)
                                {
                                    Amazon.EC2.Model.DryRunResponse resp = ((SolderaEC2Client)amazonClient).Ec2ApiConnection.AmazonEC2Client.DryRun(i);
                                    // A failed response throws its own error, or a generic one
                                    // when Error is null; All stops at the first throw, and the
                                    // catch below wraps it.
                                    if (!resp.IsSuccessful)
                                    {
                                        throw resp.Error ?? new Exception("response in error");
                                    }
                                }
                                return true;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format(I18N.Resource_en.AgentlessAPIConnectFail), ex);
                    }
                    break;
                    #endregion
                default:
                    // Any other client value fails Open here.
                    throw (new Exception(settings["Client".ToLower()] + " is not supported."));
            }
            if (settings.ContainsKey("SolderaBuildin".ToLower()))
            {
                var insertOps = settings["SolderaBuildin".ToLower()];
                // SolderaBuildin is an ampersand-separated list; only Oracle_L3 is accepted and
                // any other entry fails Open.
                foreach (var i in insertOps.Split('&'))
                {
                    if (i == "Oracle_L3")
                    {
                        continue;
                    }
                    throw new Exception(i + " is not supported.");
                }
            }
            #endregion
            // State becomes Open only after both the access check and the SolderaBuildin check
            // have passed.
            state = ConnectionState.Open;
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotImplementedException("BeginDbTransaction Not Implemented");
        }
        protected override DbCommand CreateDbCommand()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Static, so all connections share one lock object and the EC2 dry-run checks run one at a
        /// time across the process.
        /// </summary>
        static readonly object connMonitorObj = new object();
    }
}
