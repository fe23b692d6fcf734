/*
 * Turns one query text into one or more submitted AWS queries and a reader over their results.
 * AthenaCommand.ExecuteDbDataReader seeds the replacement tokens and picks the "AmazonEC2" or
 * "Athena" group of exec connections from its AthenaConnection. It builds one AthenaExecCommand
 * per exec connection and calls ConfigReader on each in turn, chaining the resulting
 * AthenaExecDataReaders through ReaderConfig.Pass before wrapping them in a single
 * AthenaDataReader. Each exec command first picks an AWS client in ConfigClient, parsing EC2 lines
 * and running any Start/Reset pre-query under a shared lock. It then substitutes the tokens and
 * submits the query in ConfigCommand. When a failure is flagged as retryable, the exec connection
 * reloads its client, and ReloadCommand lets a reader redo this setup.
 */
using Athena;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using SOLDERALog;
using System.Data;
using SOLDERA.Common.ADO.AthenaADO;

namespace SOLDERA.Common.ADO.AthenaADO
{
    /// <summary>
    /// Runs the command text against one AthenaExecConnection; its readers are built through
    /// ConfigReader rather than the DbCommand execute methods.
    /// </summary>
    public class AthenaExecCommand : DbCommand
    {
        private DbConnection connection;

        private DbTransaction transaction;

        private String commandText;

        private int commandTimeout;

        private CommandType commandType;

        protected override DbConnection DbConnection
        {
            get { return this.connection; }
            // The cast throws InvalidCastException for any connection that is not an
            // AthenaExecConnection; null is stored as null.
            set { this.connection = (AthenaExecConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return this.transaction; }
            // Same rule as the connection setter: only an AthenaTransaction or null is accepted.
            set { this.transaction = (AthenaTransaction)value; }
        }

        public override string CommandText
        {
            get
            {
                return this.commandText;
            }
            set
            {
                this.commandText = value;
            }
        }

        public override int CommandTimeout
        {
            get
            {
                return this.commandTimeout;
            }
            set
            {
                this.commandTimeout = value;
            }
        }

        public override CommandType CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                throw new NotImplementedException("DbParameterCollection Not Implemented");
            }
        }

        public override Boolean DesignTimeVisible
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Cancel()
        {
            throw new NotImplementedException("Cancel Not Implemented");
        }

        public override int ExecuteNonQuery()
        {
            throw new NotImplementedException("ExecuteNonQuery Not Implemented");
        }

        public override Object ExecuteScalar()
        {
            throw new NotImplementedException("ExecuteScalar Not Implemented");
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotImplementedException("CreateDbParameter Not Implemented");
        }

        /// <summary>
        /// Filled by AthenaCommand.ConfigReader with the parent command, page size and debug start;
        /// ConfigClient and ConfigReader read CommandConfig.AthenaCommand, so it must be set before
        /// ConfigReader runs.
        /// </summary>
        private AthenaExecCommandConfig commandConfig = new AthenaExecCommandConfig();
        public AthenaExecCommandConfig CommandConfig { get { return commandConfig; } }

        /// <summary>
        /// Parses the first parenthesised group of one EC2 line into columns. For example,
        /// "EC2:${Instances(Id:InstanceId:DataType=System.String|Nullable=false, Name)}" gives
        /// column Id with Source "InstanceId", Nullable false and DataType string. It also gives
        /// column Name with Source "", Nullable true and DataType object.
        /// </summary>
        private Dictionary<string, SolderaColumn> ExtractEC2Columns(string commandText)
        {
            // With no "(" IndexOf gives -1, so the offset is 0 and the whole line is used. With no
            // ")" the next Substring gets length -1 and throws ArgumentOutOfRangeException.
            var defColumns = commandText.Substring(commandText.IndexOf("(") + "(".Length);
            defColumns = defColumns.Substring(0, defColumns.IndexOf(")"));

            // RemoveEmptyEntries drops items such as the middle one in "a,,b", but an item of only
            // spaces survives and trims to an empty name.
            var colunmNames = defColumns.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            var defs = colunmNames.Select(i =>
            {
                var id = i.Split(new char[] { ':' });
                return id.Select(ii => ii.Trim()).ToArray();
            }).ToArray();

            var names = defs.Select(i => i[0]).ToArray();
            // Each occurrence of a repeated name is kept, so names a, b, a give dups "a,a".
            var dups = names.Where(i => 1 < names.Where(ii => i == ii).Count()).ToArray();
            // Checking here gives a message naming the duplicates and the command instead of the
            // bare ArgumentException that ToDictionary would throw.
            if (0 < dups.Length) { throw new Exception("duplicated names in definiton:" + String.Join(",", dups) + ". \r\n command:" + commandText + "."); }

            var columns = defs.ToDictionary(
                i => i[0],
                i =>
                {
                    Dictionary<string, string> attributes;
                    // Only a third ':' part carries attributes, and any further parts are ignored.
                    // An attribute without '=' throws IndexOutOfRangeException, and a repeated
                    // attribute key throws in ToDictionary.
                    if (2 < i.Length)
                    {
                        var sts = i[2].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        attributes = sts.Select(ii => ii.Split(new char[] { '=' })).ToDictionary(ii => ii[0], ii => ii[1]);
                    }
                    else { attributes = new Dictionary<string, string>(); };
                    // Boolean.Parse accepts only true or false in any letter case, otherwise it
                    // throws FormatException. Type.GetType returns null for a type name it cannot
                    // resolve.
                    return new Athena.SolderaColumn
                    {
                        Name = i[0],
                        Source = (1 < i.Length) ? i[1] : "",
                        Nullable = (attributes.ContainsKey("Nullable")) ? Boolean.Parse(attributes["Nullable"]) : true,
                        DataType = (attributes.ContainsKey("DataType")) ? Type.GetType(attributes["DataType"]) : typeof(object)
                    };
                });
            return columns;
        }

        /// <summary>
        /// Maps each non-blank line of the text to its columns, and the line itself is the key. Any
        /// parse error, including two identical lines, is rethrown wrapped with the full text.
        /// </summary>
        private Dictionary<string, Dictionary<string, SolderaColumn>> ExtractEC2Commands(string commandText)
        {
            try
            {
                // Splitting on '\r' alone and then trimming also removes the '\n' of a CRLF line
                // break.
                var cmds = commandText.Split(new char[] { '\r' }).Select(i => i.Trim()).Where(i => !String.IsNullOrEmpty(i));

                return cmds.ToDictionary(i => i, i => ExtractEC2Columns(i));
            }
            catch (Exception ex)
            {
                throw new Exception("Extract EC2 Commands failed. " + commandText, ex);
            }
        }

        /// <summary>
        /// Returns false, doing nothing, unless the line contains "EC2:${Start:" or "EC2:${Reset:".
        /// A line containing both makes SingleOrDefault throw.
        /// </summary>
        private static bool StartOrResetEC2Cmd(string command, DbConnection connection, AthenaExecConnection execConnection)
        {
            var cmdType = new[] { "Start", "Reset" }.Where(i => command.Contains("EC2:${" + i + ":")).SingleOrDefault();
            if (String.IsNullOrEmpty(cmdType)) { return false; }

            // Cuts by the prefix length rather than its position, so the line must begin with the
            // prefix. For example, "EC2:${Start:Instances(Id)}" gives cmd "Instances".
            var cmd = command.Substring(("EC2:${" + cmdType + ":").Length);
            cmd = cmd.Substring(0, cmd.IndexOf("("));

            // The state object is keyed by the command name and the EC2 API connection's unique
            // name; its display name is used only in log messages.
            var versionReset = Athena.SolderaEC2CopyClient.GetVersionReset(cmd, ((SolderaEC2Client)(execConnection.AmazonClient)).Ec2ApiConnection.GetUniqueName());
            var connNames = ((SolderaEC2Client)(execConnection.AmazonClient)).Ec2ApiConnection.GetDisplayName();
            // The lock object comes from SolderaEC2CopyClient.GetVersionReset for this command
            // and connection name, so connections that share a source take turns: the first one
            // fetches and the rest reuse the result until it expires.
            lock (versionReset)
            {
                // A Reset line sets Version to 0, so the fetch below always runs for it even when
                // an unexpired result exists.
                if (cmdType.Contains("Reset"))
                {
                    SOLDERALogger.DEFAULT.Debug("shared source is reset and restart by Reset. " + cmd + "\r\n" + connNames);
                    versionReset.Version = 0;
                }
                // Version 1 means an earlier caller finished a fetch while holding this lock. That
                // result is reused until the time since VersionDate exceeds VersionExpire.
                if (1 == versionReset.Version)
                {
                    if (versionReset.VersionExpire < DateTime.Now - versionReset.VersionDate)
                    {
                        SOLDERALogger.DEFAULT.Debug("shared source is reset and restart by Expire. " + cmd + "\r\n" + connNames);
                        versionReset.Version = 0;
                    }
                    else
                    {
                        SOLDERALogger.DEFAULT.Debug("shared source is skiped and reused. " + cmd + "\r\n" + connNames);
                        return true;
                    }
                }
                {
                    // Reached with Version 0, which becomes 1. VersionDate is taken before the
                    // fetch, so expiry counts from the start of the fetch.
                    SOLDERALogger.DEFAULT.Debug("shared source is start and shared. " + cmd + "\r\n" + connNames);
                    versionReset.Version += 1;
                    versionReset.VersionDate = DateTime.Now;

                    var sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    try
                    {
                    using (var conn = new AthenaConnection())
                    {
                        // Works on a copy of the parent AthenaConnection's settings, so setting
                        // the "region" key to "AmazonEC2:" plus the exec connection's region does
                        // not change the parent.
                        conn.Settings = ((AthenaConnection)connection).Settings.ToDictionary(i => i.Key, i => i.Value);
                        conn.Settings["Region".ToLower()] = "AmazonEC2:" + execConnection.Settings["Region".ToLower()];
                        conn.Open();

                        var sharecmd = conn.CreateCommand();
                        // Rewrites "Start:" or "Reset:" to "Share:", replacing every occurrence in
                        // the line. Rows are drained and discarded, because only running the share
                        // query matters here.
                        sharecmd.CommandText = command.Replace(cmdType + ":", "Share:");
                        var rd = sharecmd.ExecuteReader();
                        while (rd.Read()) { }
                        rd.Close();
                    }
                    }
                    catch
                    {
                        // Resetting Version to 0 on failure makes the next caller fetch again
                        // instead of reusing a result that never arrived.
                        versionReset.Version = 0;
                        throw;
                    }

                    var elapsed = sw.Elapsed;
                    sw.Stop();

                    SOLDERALogger.DEFAULT.Debug("shared source retrived in " + elapsed + ". " + cmd + "\r\n" + connNames);

                    // The expiry is three times the fetch time. A 40 s fetch gives 2 min, which
                    // the 3.1 min minimum below then raises; a 90 s fetch gives 4.5 min, which
                    // stays.
                    versionReset.VersionExpire = new[] { elapsed, elapsed, elapsed }.Aggregate((total, next) => total + next);
                }
                // Athena Timeout is 3.00 minute, ensure shared-result will be expired after Athena Timeout.
                var minimumExpire = TimeSpan.FromMinutes(3.1);
                if (versionReset.VersionExpire < minimumExpire)
                {
                    versionReset.VersionExpire = minimumExpire;
                }
                SOLDERALogger.DEFAULT.Debug("shared source will be expire in next " + versionReset.VersionExpire + ". " + cmd + "\r\n" + connNames);
            }
            // True tells ConfigClient to skip this line, so no client is built from a Start or
            // Reset line.
            return true;
        }

        /// <summary>
        /// Picks the client, then submits the query with the token values, and returns a reader
        /// config holding the query id and the names needed to reload. The commandReplacements
        /// dictionary is changed in place by ConfigCommand.
        /// </summary>
        public AthenaExecReaderConfig ConfigReader(Dictionary<string, string> commandReplacements)
        {
            var execConnection = ((AthenaExecConnection)(this.connection));

            // build awsClient
            var awsClient = ConfigClient(execConnection);

            // Only ConfigCommand, the submit and wait, is timed; the client setup is not. The time
            // is added to the reader's, the parent command's and the parent connection's
            // DEBUG_TimeSpanQuery.
            var lap = new System.Diagnostics.Stopwatch();
            lap.Start();
            {
                // convert commandText until all the commandText and commandReplacements in the CommandConfig properties
                String ROW_VALUE_Name;
                String ROW_VERSION_Name;
                String queryExecutionId;
                ConfigCommand(commandReplacements, awsClient, out ROW_VALUE_Name, out ROW_VERSION_Name, out queryExecutionId);

                var elapsed = lap.Elapsed;
                lap.Stop();

                // build execDataReader
                var readerConfig = new AthenaExecReaderConfig()
                {
                    // common object
                    Connection = execConnection,
                    Command = this,

                    // preserved data for reloadable
                    AthenaCommand = this.commandConfig.AthenaCommand,
                    ROW_VALUE_Name = ROW_VALUE_Name,
                    ROW_VERSION_Name = ROW_VERSION_Name,
                    QueryExecutionId = queryExecutionId,
                    MaxPageSize = this.CommandConfig.MaxPageSize,
                    DEBUG_MakePageRequest_Begin = this.CommandConfig.DEBUG_MakePageRequest_Begin
                };

                readerConfig.DEBUG_TimeSpanQuery += elapsed;
                readerConfig.AthenaCommand.CommandConfig.DEBUG_TimeSpanQuery += elapsed;
                ((AthenaConnection)readerConfig.AthenaCommand.Connection).ConnectionConfig.DEBUG_TimeSpanQuery += elapsed;

                return readerConfig;
            }
        }

        /// <summary>
        /// For EC2 text, each line is handled in turn: Start/Reset lines run the shared fetch and
        /// are skipped, and every other line builds a client picked by its prefix. With several
        /// such lines, the client built last is kept. If every line is Start or Reset, the result
        /// is null. The chosen client replaces the connection's AmazonClient, so a later call on
        /// this connection starts from it.
        /// </summary>
        private ISolderaAWSClient ConfigClient(AthenaExecConnection execConnection)
        {
            ISolderaAWSClient awsClient = null;

            // Both casts are taken from the client as it was before this call. An EC2 line that
            // builds a client needs the connection's client to be a SolderaEC2Client, otherwise
            // ec2Client is null and reading Ec2ApiConnection throws.
            var ec2Client = execConnection.AmazonClient as SolderaEC2Client;
            var athenaClient = execConnection.AmazonClient as SolderaAthenaClient;
            if (commandText.Contains("EC2:${"))
            {
                foreach (var cmd in ExtractEC2Commands(commandText))
                {
                    var id = cmd.Key;
                    if (StartOrResetEC2Cmd(cmd.Key, this.commandConfig.AthenaCommand.Connection, execConnection)) { continue; }

                    if (cmd.Key.Contains("EC2:${Share:Instances("))
                    {
                        awsClient = new SolderaEC2ShareClient<SolderaEC2InstanceClient>(new SolderaEC2InstanceClient(ec2Client.Ec2ApiConnection, cmd.Value, id));
                    }
                    else if (cmd.Key.Contains("EC2:${Share:Images("))
                    {
                        awsClient = new SolderaEC2ShareClient<SolderaEC2ImageClient>(new SolderaEC2ImageClient(ec2Client.Ec2ApiConnection, cmd.Value, id));
                    }
                    else if (cmd.Key.Contains("EC2:${Share:Volumes("))
                    {
                        awsClient = new SolderaEC2ShareClient<SolderaEC2VolumeClient>(new SolderaEC2VolumeClient(ec2Client.Ec2ApiConnection, cmd.Value, id));
                    }
                    else if (cmd.Key.Contains("EC2:${Copy:Instances("))
                    {
                        awsClient = new SolderaEC2CopyClient(ec2Client.Ec2ApiConnection, cmd.Value, id, "Instances", cmd.Key);
                    }
                    else if (cmd.Key.Contains("EC2:${Copy:Images("))
                    {
                        awsClient = new SolderaEC2CopyClient(ec2Client.Ec2ApiConnection, cmd.Value, id, "Images", cmd.Key);
                    }
                    else if (cmd.Key.Contains("EC2:${Copy:Volumes("))
                    {
                        awsClient = new SolderaEC2CopyClient(ec2Client.Ec2ApiConnection, cmd.Value, id, "Volumes", cmd.Key);
                    }
                    else if (cmd.Key.Contains("EC2:${Instances("))
                    {
                        awsClient = new SolderaEC2InstanceClient(ec2Client.Ec2ApiConnection, cmd.Value, id);
                    }
                    else if (cmd.Key.Contains("EC2:${Images("))
                    {
                        awsClient = new SolderaEC2ImageClient(ec2Client.Ec2ApiConnection, cmd.Value, id);
                    }
                    else if (cmd.Key.Contains("EC2:${Volumes("))
                    {
                        awsClient = new SolderaEC2VolumeClient(ec2Client.Ec2ApiConnection, cmd.Value, id);
                    }
                    else { throw new Exception("Not Supported EC2 command: " + commandText); }
                }
            }
            else
            {
                awsClient = execConnection.AmazonClient;
            }

            // void ec2Display
            if (ec2Client != null && String.IsNullOrEmpty(ec2Client.DisplayName))
            {
                SOLDERALogger.DEFAULT.Debug("extended client " + ec2Client.GetType() + " reset DisplayName");
                var displayName = ec2Client.GetDescribeConnection().GetDisplayName();
                ec2Client.DisplayName = displayName;
            }

            // void athenaDisplay
            if (athenaClient != null && String.IsNullOrEmpty(athenaClient.DisplayName))
            {
                SOLDERALogger.DEFAULT.Debug("extended client " + athenaClient.GetType() + " reset DisplayName");
                var displayName = athenaClient.GetDescribeConnection().GetDisplayName();
                athenaClient.DisplayName = displayName;
            }

            ((AthenaExecConnection)(this.connection)).AmazonClient = awsClient;

            return awsClient;
        }


        /// <summary>
        /// Derives the row-value and row-version names, substitutes every replacement key into a
        /// copy of the text, then submits the query and waits for it.
        /// </summary>
        private void ConfigCommand(
            Dictionary<string, string> commandReplacements,
            ISolderaAWSClient awsClient,
            out String ROW_VALUE_Name,
            out String ROW_VERSION_Name,
            out String queryExecutionId)
        {
            ROW_VALUE_Name = "";
            // Only the first "${SKIP_ROW_VALUE_...}" in the text is handled. For "id >
            // ${SKIP_ROW_VALUE_Id}", the key is "${SKIP_ROW_VALUE_Id}" and ROW_VALUE_Name is "Id",
            // and that key gets the value of "${SKIP_ROW_VALUE}". Add throws if the key is already
            // in the dictionary.
            if (commandReplacements.ContainsKey("${SKIP_ROW_VALUE}"))
            {
                var index = commandText.IndexOf("${SKIP_ROW_VALUE_");
                if (0 <= index)
                {
                    var key = commandText.Substring(index);
                    key = key.Substring(0, key.IndexOf("}")) + "}";
                    ROW_VALUE_Name = key.Substring("${SKIP_ROW_VALUE_".Length);
                    ROW_VALUE_Name = ROW_VALUE_Name.Substring(0, ROW_VALUE_Name.Length - 1);
                    commandReplacements.Add(key, commandReplacements["${SKIP_ROW_VALUE}"]);
                }
            }

            ROW_VERSION_Name = "";
            if (commandReplacements.ContainsKey("${PUT_ROW_VERSION}"))
            {
                var index = commandText.IndexOf("${PUT_ROW_VERSION");
                if (0 <= index)
                {
                    // Parses the current version and adds one, so "0" becomes "1". The new value
                    // is written back so the substitution below uses it. A non-integer value
                    // throws FormatException.
                    ROW_VERSION_Name = (Int32.Parse(commandReplacements["${PUT_ROW_VERSION}"]) + 1).ToString();
                    commandReplacements["${PUT_ROW_VERSION}"] = ROW_VERSION_Name;
                }
            }

            var command = new String(commandText.ToCharArray());
            // "${SKIP_ROW_VALUE}" is not a substring of "${SKIP_ROW_VALUE_Id}", since the brace
            // comes where the underscore does, so replacing the plain key cannot spoil the
            // suffixed one.
            foreach (var item in commandReplacements.Keys)
            {
                command = command.Replace(item, commandReplacements[item]);
            }

            try
            {
                // exec SubmitAWSQuery
                queryExecutionId = awsClient.SubmitAWSQuery(command);
                awsClient.WaitForQueryToComplete(queryExecutionId, (int)TimeSpan.FromSeconds(2d).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                // The client is reloaded on the connection only when
                // AthenaConnection.SugguestRetryConnection flags the error. The exception is
                // rethrown either way, so any retry is left to the caller.
                if (AthenaADO.AthenaConnection.SugguestRetryConnection(ex)) {
                    ReloadCommand(ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Exec commands are only read through the AthenaExecDataReader built from ConfigReader, so
        /// this throws NotSupportedException.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw new NotSupportedException();
        }

        private void ReloadCommand(Exception ex)
        {
            ((AthenaExecConnection)(this.connection)).ReloadClient(this, ex);
        }

        /// <summary>
        /// Reloads the client through the reader's connection, then runs ConfigReader again, which
        /// submits a new query. Only the new query id and row version are copied into the existing
        /// reader config; its other settings stay as they were.
        /// </summary>
        public void ReloadCommand(AthenaExecDataReader reader, Dictionary<string, string> commandReplacements, Exception ex)
        {
            reader.ReaderConfig.Connection.ReloadClient(this, ex);

            var config = this.ConfigReader(commandReplacements);

            // preserved data for reloadable
            reader.ReaderConfig.QueryExecutionId = config.QueryExecutionId;
            reader.ReaderConfig.ROW_VERSION_Name = config.ROW_VERSION_Name;
        }
    }

    /// <summary>
    /// The command users run on an AthenaConnection. It fans out into one AthenaExecCommand and one
    /// AthenaExecDataReader per exec connection of the chosen group.
    /// </summary>
    public class AthenaCommand : DbCommand
    {
        private DbConnection connection;

        private DbTransaction transaction;

        private String commandText;

        private int commandTimeout;

        private CommandType commandType;

        protected override DbConnection DbConnection
        {
            get { return this.connection; }
            // The cast throws InvalidCastException for any connection that is not an
            // AthenaConnection.
            set { this.connection = (AthenaConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return this.transaction; }
            set { this.transaction = (AthenaTransaction)value; }
        }

        public override string CommandText
        {
            get
            {
                return this.commandText;
            }
            set
            {
                this.commandText = value;
            }
        }

        public override int CommandTimeout
        {
            get
            {
                return this.commandTimeout;
            }
            set
            {
                this.commandTimeout = value;
            }
        }

        public override CommandType CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                throw new NotImplementedException("DbParameterCollection Not Implemented");
            }
        }

        public override Boolean DesignTimeVisible
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Cancel()
        {
            throw new NotImplementedException("Cancel Not Implemented");
        }

        public override int ExecuteNonQuery()
        {
            throw new NotImplementedException("ExecuteNonQuery Not Implemented");
        }

        public override Object ExecuteScalar()
        {
            throw new NotImplementedException("ExecuteScalar Not Implemented");
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotImplementedException("CreateDbParameter Not Implemented");
        }

        private AthenaCommandConfig commandConfig = new AthenaCommandConfig();
        public AthenaCommandConfig CommandConfig { get { return commandConfig; } }

        /// <summary>
        /// Null until a reader is first executed, and replaced on each execution.
        /// </summary>
        private List<AthenaExecCommand> execCommands;

        public List<AthenaExecCommand> ExecCommands { get { return execCommands; } }

        private List<AthenaExecDataReader> execDataReaders;

        public List<AthenaExecDataReader> ExecDataReaders { get { return execDataReaders; } }

        /// <summary>
        /// Text containing "EC2:${" selects the "AmazonEC2" connection group, and any other text
        /// selects "Athena". Each new exec command copies this command's text, timeout, page size
        /// and debug start, and points back to this command.
        /// </summary>
        private AthenaReaderConfig ConfigReader(Dictionary<string, string> commandReplacements)
        {
            var fail = "";
            if (commandText.Contains("EC2:${")) { fail = "AmazonEC2"; } else { fail = "Athena"; }

            // convert SOLDERA.EnterprisePortal.AthenaConnection to AthenaExecConnection(s)
            execCommands = ((AthenaConnection)connection).ConnectionConfig.ExecConnectionMap[fail].Select(i =>
                new AthenaExecCommand()
                {
                    CommandText = commandText,
                    CommandTimeout = commandTimeout,
                    Connection = i,
                    CommandConfig = { AthenaCommand = this, MaxPageSize = commandConfig.MaxPageSize, DEBUG_MakePageRequest_Begin = commandConfig.DEBUG_MakePageRequest_Begin }
                }).ToList
                ();

            AthenaExecDataReader oldDataReader = null;
            // ToList makes the lazy Select run in order, so queries are submitted one exec
            // connection after another and the captured oldDataReader passes each config to the
            // next. An exception from any connection stops the rest.
            execDataReaders = execCommands.Select(i =>
            {
                // Each exec command gets its own copy of the replacements, so one command's added
                // keys and raised version stay out of the others; every command starts from
                // version "0".
                var execDataReader = new AthenaExecDataReader(i.ConfigReader(commandReplacements.ToDictionary(c => c.Key, c => c.Value)));
                if (oldDataReader != null) { oldDataReader.ReaderConfig.Pass(execDataReader.ReaderConfig); }
                oldDataReader = execDataReader;
                return execDataReader;
            }
                ).ToList();

            // Holds only the connection and this command; the per-connection readers are reached
            // through ExecDataReaders.
            var readerConfig = new AthenaReaderConfig()
                {
                    // common object
                    Connection = (AthenaConnection)connection,
                    Command = this
                };

            return readerConfig;
        }

        /// <summary>
        /// Seeds the tokens for a first read: skip count 0, skip value the SQL empty string literal
        /// '', and version 0, which ConfigCommand raises to 1. "${SKIP_ROW_COUNT}" gets no special
        /// handling and is only substituted as text.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // config AthenaExecDataReader(s)
            Dictionary<String, String> commandReplacements = new Dictionary<string, string>()
            {
                {"${SKIP_ROW_COUNT}", "0"},{"${SKIP_ROW_VALUE}", "''"},{"${PUT_ROW_VERSION}", "0"}
            };
            var readerConfig = this.ConfigReader(commandReplacements);

            // config single DataReader
            return new AthenaDataReader(readerConfig);
        }
    }
}
