/*
 * Implements a DbConnection that opens nothing itself. Instead it fans out into one
 * AthenaExecConnection for each client type and region found in its settings. Setting
 * ConnectionString parses the string into the settings dictionary that Open reads, so it has to be
 * set first. Open groups per-region copies of the settings under the keys Athena and AmazonEC2,
 * opens an exec connection for each copy and stores them in ConnectionConfig.ExecConnectionMap;
 * Close closes and empties that map. Static helpers scan an exception and its inner exceptions to
 * suggest reconnecting or resending.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaConnection : DbConnection, IDisposable
    {
        private string connectionString;
        /// <summary>
        /// Parsed settings, looked up everywhere in this class by lowercase key names; replaced
        /// wholesale by the ConnectionString and Settings setters.
        /// </summary>
        private Dictionary<string, string> settings;
        private AthenaConnectionConfig connectionConfig = new AthenaConnectionConfig();
        private ConnectionState state;

        #region static

        /// <summary>
        /// Keeps the decoded text, but falls back to the original value when decoding throws or
        /// yields null or an empty string.
        /// </summary>
        static string Read(String value) {
            try
            {
                string d = EncryptUtil.Decode(value);
                return string.IsNullOrEmpty(d) == true ? value : d;
            }
            catch (Exception) {
                return value;
            }
        }

        static IEnumerable<Exception> FindExceptions(Exception ex) {
            while(ex != null) {
                yield return ex;
                ex = ex.InnerException;
            }
        }

        /// <summary>
        /// Joins the messages of the whole exception chain with | and upper-cases them, so a match
        /// on any nested exception counts and case does not matter. For example, an inner message
        /// 'token expired' becomes 'TOKEN EXPIRED' and matches EXPIRE; EOF matches only with a
        /// space before or after it.
        /// </summary>
        public static bool SugguestRetryConnection(Exception ex) {
            var messages = string.Join("|", FindExceptions(ex).Select(i => i.Message)).ToUpper();
            if (new String[] { "EXPIRE", " EOF", "EOF " }.Any(i => messages.Contains(i))) return true;
            return false;
        }

        /// <summary>
        /// Returns false only when a connection marker is present and no traffic marker is. So
        /// 'session expired' gives false, while 'request timeout after EOF' gives true because
        /// TIMEOUT is checked first.
        /// </summary>
        public static bool SugguestRetryTraffic(Exception ex)
        {
            var messages = string.Join("|", FindExceptions(ex).Select(i => i.Message)).ToUpper();
            if (new String[] { "UNMARSHALL", "TIMEOUT", "TIME OUT" }.Any(i => messages.Contains(i))) return true;
            // With no marker of either kind, including a null exception whose joined text is
            // empty, the failure is still treated as retryable traffic.
            return !SugguestRetryConnection(ex);
        }

        #endregion

        #region public properties

        public override string ConnectionString
        {
            get
            {
                return this.connectionString;
            }
            set
            {
                this.connectionString = value;

                var sb = new DbConnectionStringBuilder();
                try
                {
                    sb.ConnectionString = this.connectionString;
                }
                catch (Exception ex)
                {

                    throw new Exception("connectionString parse error. " + this.connectionString, ex);
                }

                // Every value is passed through Read before it is stored.
                this.settings = sb.Keys.Cast<String>().ToDictionary(i => i, i => Read((String)sb[i]));
                // Drops entries whose value starts with ${, so such a setting counts as absent:
                // Region=${x} leaves no region key and Open skips the unprefixed Region items.
                this.settings = this.settings.Where(i => !i.Value.StartsWith("${")).ToDictionary(i => i.Key, i => i.Value);
            }
        }

        public AthenaConnectionConfig ConnectionConfig
        {
            get
            {
                return this.connectionConfig;
            }
        }

        /// <summary>
        /// Keeps the comma-separated items that start with prefix and cuts the prefix off. With
        /// 'Athena:us-east-1, AmazonEC2:eu-west-1, us-west-2' and prefix 'Athena:' the result is
        /// ['us-east-1']; a bare 'Athena:' yields an empty string, which Open rejects.
        /// </summary>
        List<String> FindRegions(string items, string prefix)
        {
            return items.Split(',').Select(i => i.Trim()).Where(i => i.StartsWith(prefix)).Select(i => i.Substring(prefix.Length)).ToList();
        }

        /// <summary>
        /// Keeps the trimmed items with no colon, so the same input gives ['us-west-2']; an empty
        /// item, as in 'a,,b', comes back as an empty string.
        /// </summary>
        List<String> FindRegions(string items)
        {
            return items.Split(',').Select(i => i.Trim()).Where(i => !i.Contains(":")).ToList();
        }

        public Dictionary<String, String> Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        public override string Database
        {
            get
            {
                // Throws KeyNotFoundException when no database key was parsed.
                return this.settings["Database".ToLower()];
            }
        }

        public override ConnectionState State
        {
            get
            {
                return this.state;
            }
        }

        public override string DataSource
        {
            get
            {
                throw new NotImplementedException("DataSource Not Implemented");
            }
        }

        public override string ServerVersion
        {
            get
            {
                throw new NotImplementedException("ServerVersion Not Implemented");
            }
        }

        #endregion

        #region public methods

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotImplementedException("ChangeDatabase Not Implemented");
        }

        public override void Close()
        {
            // Closes the exec connections of every client type before the map is cleared.
            foreach (var i in this.connectionConfig.ExecConnectionMap.Values.SelectMany(i => i))
            {
                i.Close();
            }

            this.connectionConfig.ExecConnectionMap.Clear();

            this.state = ConnectionState.Closed;
        }

        public override void Open()
        {
            // Each Region item prefixed with a client type and a colon becomes a full copy of the
            // settings, with client set to that type and region set to the item, so each exec
            // connection gets its own dictionary.
            var typeRegionMap = new String[] { "Athena", "AmazonEC2" }.ToDictionary(i => i, i => this.FindRegions(Athena.SolderaDescribeConnection.TryGetConnSetting(this.settings, "Region"), i + ":").Select(r =>
            {
                if (String.IsNullOrEmpty(r)) {
                    var message = "Setting of Region for " + i + " contains one or more empty item.";
                    SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                    throw new Exception(message);
                }
                
                Dictionary<String, String> t = this.settings.ToDictionary(t1 => t1.Key, t1 => t1.Value);
                t["Client".ToLower()] = i;
                t["Region".ToLower()] = r;
                return t;
            }).ToList());

            // AWS client is not specified
            if (this.settings.ContainsKey("Region".ToLower()))
                typeRegionMap["Athena"].AddRange(this.FindRegions(Athena.SolderaDescribeConnection.TryGetConnSetting(this.settings, "Region")).Select(r =>
                {
                    if (String.IsNullOrEmpty(r))
                    {
                        var message = "Setting of Region for Athena contains one or more empty item.";
                        SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                        throw new Exception(message);
                    }

                    // Region items with no colon default to the Athena client and are appended
                    // after the prefixed ones: Region='Athena:us-east-1,us-west-2' gives two
                    // Athena entries, us-east-1 then us-west-2.
                    Dictionary<String, String> t = this.settings.ToDictionary(t1 => t1.Key, t1 => t1.Value);
                    t["Client".ToLower()] = "Athena";
                    t["Region".ToLower()] = r;
                    return t;
                }).ToList());

            // region setting should be required for EC2
            if (this.settings.ContainsKey("EC2Connection".ToLower()))
                typeRegionMap["AmazonEC2"].AddRange(this.FindRegions(Athena.SolderaDescribeConnection.TryGetConnSetting(this.settings, "EC2Connection")).Select(r =>
                {
                    if (String.IsNullOrEmpty(r))
                    {
                        var message = "Setting of Region for EC2Connection contains one or more empty item.";
                        SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                        throw new Exception(message);
                    }

                    // Only the colon-free EC2Connection items are taken here; a prefixed item in
                    // EC2Connection is dropped.
                    var t = this.settings.ToDictionary(t1 => t1.Key, t1 => t1.Value);
                    t["Client".ToLower()] = "AmazonEC2";
                    t["Region".ToLower()] = r;
                    return t;
                }).ToList());

            // The count combines AmazonEC2: items from Region with items from EC2Connection. So
            // Region='AmazonEC2:eu-west-1' together with EC2Connection='eu-west-1' makes two
            // entries and throws.
            if (typeRegionMap["AmazonEC2"].Count > 1) {
                var message = "Setting of Region for EC2Connection can only contains one item.";
                SOLDERALog.SOLDERALogger.DEFAULT.Error("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], " + message);
                throw new Exception(message);
            }

            if (typeRegionMap.Values.SelectMany(v => v).Count() == 0) {
                var message = "Setting of Region for both Athena or EC2Connection is not provided.";
                throw new Exception(message);
            }

            this.state = ConnectionState.Connecting;
            var s = new Stopwatch();
            s.Start();

            // Exec connections are opened one at a time inside ToDictionary; if any Open throws,
            // ExecConnectionMap is not assigned and State stays Connecting.
            this.connectionConfig.ExecConnectionMap = typeRegionMap.ToDictionary(i => i.Key, i =>
                i.Value.Select(settingsExec =>
                {
                    var c = new AthenaExecConnection();
                    // The exec connection's ConnectionString receives only the client type name;
                    // the region and other values arrive through Settings.
                    c.ConnectionString = i.Key;
                    c.Settings = settingsExec;
                    c.ConnectionConfig.AthenaConnection = this;
                    c.Open();
                    return c;
                }).ToList());

            // The time taken is added to both the open and the total debug counters, so repeated
            // opens accumulate.
            var elapsed = s.Elapsed;
            s.Stop();
            this.connectionConfig.DEBUG_TimeSpanQuery_Open += elapsed;
            this.connectionConfig.DEBUG_TimeSpanQuery += elapsed;
            this.state = ConnectionState.Open;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotImplementedException("BeginDbTransaction Not Implemented");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new AthenaCommand { Connection = this };
        }
        #endregion

        void IDisposable.Dispose()
        {
            this.Close();
            this.Dispose();
        }
    }
}
