/*
 * Pulls rows from a configured database into CSV files, one or more per configured table. It can
 * then zip those files together with a copy of the config that has its passwords removed, and
 * upload the archive by FTP or SFTP. A config XML, read through the resource adapter or passed in
 * as a string, is parsed into a TaskExtractorConfig; that object picks the IDatabase
 * implementation and supplies the table list. Login values set on this object then override the
 * connection settings from the config. ExportAndUpload runs a pass in order: open a session, run
 * the begin scripts, run session-start SQL and one table export per table, run the final scripts,
 * zip, and upload if chosen. Progress and faults reach callers through ExtractorEventHandle. The
 * fields taskExtractorConfig, m_database and m_isExternalEncryptData are shared across calls, so a
 * LoadConfig path must run before any export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Xml;

using SOLDERA.DAC.DAO;
using SOLDERALog;
using torsatra.Common.DTO;
using torsatra.Common.Util;
using torsatra.Common.Model;
using torsatra.Common.IO;
using soldera.Extractor.DTO;
using soldera.Extractor.Util;
using torsatra.Common;
using soldera.Normalize.Encryption.Common;
using soldera.Extractor.DAO;
using System.Diagnostics;
using soldera.Extractor.I18N;
using soldera.Extractor.DBResResolve;
using soldera.Extractor.Ftp;

namespace soldera.Extractor
{
    /// <summary>
    /// Common Extractor.
    /// </summary>
    public class Extractor
    {
        /// <summary>
        /// ActionHandle.
        /// </summary>
        public event ExtractorProgress ExtractorEventHandle;
        /// <summary>
        /// Treats a field expression as usable only when it is non-empty and is not the word
        /// "inherit" in any letter case. CreateTableHead and ExtractOneDataTable both use this same
        /// test, so computed columns stay lined up with their header names.
        /// </summary>
        private bool IsValidExpression(String strExpression)
        {
            return !string.IsNullOrEmpty(strExpression) && !strExpression.Equals("inherit", StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        /// Schema Collection listym.
        /// </summary>
        public DBResAdapter.InternalSchemaListBind SchemaListBind { get { return schemaListBind; } }

        /// <summary>
        /// Its selected key is set by FactorIDatabaseBySchema before the config is parsed, and it
        /// is exposed read-only through SchemaListBind.
        /// </summary>
        private DBResAdapter.InternalSchemaListBind schemaListBind = new DBResAdapter.InternalSchemaListBind();

        /// <summary>
        /// Factory for the resource adapter, called each time a schema reader or a filter manager
        /// is needed. The default constructor makes it return one shared adapter instance.
        /// </summary>
        private Func<DBResAdapter> pointerDBResAdapter;

        /// <summary>
        /// The database that every export statement runs against. The string and stream LoadConfig
        /// overloads set it, and so does StartExtractor through FactorIDatabase. ExportAndUpload,
        /// ExportFiles and ExtractOneDataTable all read it, so it must be set before an export
        /// starts.
        /// </summary>
        private IDatabase m_database;

        /// <summary>
        /// Paths of the CSV files opened during the current export. ExportFiles clears it, and
        /// ExtractOneDataTable adds a path each time it opens a new split file.
        /// </summary>
        private List<string> OutFilesNames = new List<string>();


        /// <summary>
        /// Table definitions from the most recently loaded config. Each load replaces the whole
        /// list instead of merging into it.
        /// </summary>
        private List<TaskExtractorConfigTable> m_tables = new List<TaskExtractorConfigTable>();

        #region ZIP
        /// <summary>
        /// Holds the output directory, output names, label, extra files to append and the FNMS
        /// options. Many properties below read and write through to it.
        /// </summary>
        private ZipOutputRule _zipOutputRule = new ZipOutputRule();
        /// <summary>
        /// Gets or sets the zip output setting.
        /// </summary>
        /// <value>The zip output setting.</value>
        public ZipOutputRule ZipOutputRule
        {
            get
            {
                return _zipOutputRule;
            }
            set
            {
                this._zipOutputRule = value;
            }
        }
        #endregion

        #region Ftp
        /// <summary>
        /// Upload checks IsSFTPSelected before IsFTPSelected, so SFTP is used when both flags are
        /// set.
        /// </summary>
        private FTPAction _ftpAction = new FTPAction();
        /// <summary>
        /// Gets or sets the FTP action.
        /// </summary>
        /// <value>The FTP action.</value>
        public FTPAction FTPAction
        {
            get
            {
                return _ftpAction;
            }
            set
            {
                this._ftpAction = value;
            }
        }
        #endregion

        #region Database User And Login
        /// <summary>
        /// Login overrides applied by OverwriteDBConnection. A null string field leaves the value
        /// from the config in place.
        /// </summary>
        private DatabaseLogin _databaseLogin = new DatabaseLogin();
        /// <summary>
        /// Gets or sets the database login.
        /// </summary>
        /// <value>The database login.</value>
        public DatabaseLogin DatabaseLogin
        {
            get
            {
                return _databaseLogin;
            }
            set
            {
                this._databaseLogin = value;
            }
        }
        #endregion


        #region MapperField
        #region ZipOutputRule
        /// <summary>
        /// Gets or sets the name of the output company.
        /// </summary>
        /// <value>The name of the output company.</value>
        public String CompanyName { get { return _zipOutputRule.ZipOutputLabel; } 
                                       set { _zipOutputRule.ZipOutputLabel = value; } }
        /// <summary>
        /// Gets or sets the name of the output file.This property use to return Output File Name.
        /// </summary>
        /// <value>The name of the output file.</value>
        public String OutputFileName { get { return _zipOutputRule.InvokeOutputName; }
                                      set { } }
        /// <summary>
        /// Gets or sets the name of the specified file.This property use to set Specified File Name.
        /// </summary>
        /// <value>The name of the specified file.</value>
        public String SpecifiedFileName { get { return _zipOutputRule.ZipOutputName; }
                                       set { _zipOutputRule.ZipOutputName = value; } }

        /// <summary>
        /// Gets or sets the output file path.
        /// </summary>
        /// <value>The output file path.</value>
        public String OutputFilePath { get { return _zipOutputRule.ZipOutputDirectory; }
                                       // CSV files are written into this directory, and ZipFiles
                                       // looks for them here.
                                       set { _zipOutputRule.ZipOutputDirectory = value; } }

        /// <summary>
        /// Gets or sets the names of the files appended to the zip.
        /// </summary>
        /// <value>The appended file names, separated by ';'.</value>
        public String AppendFileNames { get { return _zipOutputRule.AppendFileNames; }
                                       // ZipAppendFiles splits this value on ';' and adds each
                                       // entry to the archive.
                                       set { _zipOutputRule.AppendFileNames = value; } }


        #endregion


        #region FTPAction
        /// <summary>
        /// Ftps the is selected or not
        /// </summary>
        /// <value><c>true</c> if FTP is selected; otherwise, <c>false</c>.</value>
        public bool FTP { get { return _ftpAction.IsFTPSelected; }
                          set { _ftpAction.IsFTPSelected = value; }
        }
        /// <summary>
        /// SFTPs the is selected or not
        /// </summary>
        /// <value><c>true</c> if SFTP is selected; otherwise, <c>false</c>.</value>
        public bool SFTP { get { return _ftpAction.IsSFTPSelected; }
                           set { _ftpAction.IsSFTPSelected = value; }
        }
        /// <summary>
        /// Gets or sets the FTPUsername.
        /// </summary>
        /// <value>The FTPUsername.</value>
        public String FTPUsername { get { return _ftpAction.LoginUserName; }
                                    set { _ftpAction.LoginUserName = value; }
        }
        /// <summary>
        /// Gets or sets the FTPPassword.
        /// </summary>
        /// <value>The FTPPassword.</value>
        public String FTPPassword { get { return _ftpAction.LoginPassword; }
                                    // Sent to ftp.Login in Upload together with FTPUsername.
                                    set { _ftpAction.LoginPassword = value; } }
        #endregion


        #region DatabaseLogin
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public String Port
        {
            // The port is kept as a string and only parsed by Convert.ToInt32 inside
            // OverwriteDBConnection, so a non-numeric value fails there rather than at assignment.
            get { return _databaseLogin.PortNumber; }
            set { _databaseLogin.PortNumber = value; }
        }
        /// <summary>
        /// Gets or sets the userID.
        /// </summary>
        /// <value>The userID.</value>
        public String UserID
        {
            get { return _databaseLogin.LoginUserName; }
            set { _databaseLogin.LoginUserName = value; }
        }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public String Password
        {
            get { return _databaseLogin.LoginPassword; }
            set { _databaseLogin.LoginPassword = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [integrated security].
        /// </summary>
        /// <value><c>true</c> if [integrated security]; otherwise, <c>false</c>.</value>
        public bool IntegratedSecurity
        {
            // OverwriteDBConnection pushes only a true value to the database; false leaves the
            // config's security setting as it was.
            get { return _databaseLogin.IsIntegratedLogin; }
            set { _databaseLogin.IsIntegratedLogin = value; }
        }


        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public String HostName
        {
            // When null, the host from the config XML is kept.
            get { return _databaseLogin.HostName; }
            set { _databaseLogin.HostName = value; }
        }
        /// <summary>
        /// Gets or sets the catalog.
        /// </summary>
        /// <value>The catalog.</value>
        public String Catalog
        {
            get { return _databaseLogin.Catalog; }
            set { _databaseLogin.Catalog = value; }
        }
        #endregion

        #endregion
        /// <summary>
        /// Constructors this instance.
        /// </summary>
        public Extractor()
        {
            // Builds one DBResAdapter over a DirectTypedResolver whose callbacks do nothing or
            // return fixed values. The third callback returns XmlFile, and it reads the property
            // each time it is invoked rather than capturing it at construction.
            DBResAdapter resAdapter = new DBResAdapter(null, new DirectTypedResolver(null, null, () => { return XmlFile; },
                                                                                       (visible) => { },
                                                                                       (title) => { },
                                                                                       (output) => { },
                                                                                       () => { return ""; },
                                                                                       () => { return null; },
                                                                                       () => { return null; },
                                                                                       () => { return "{0}"; }));
            // The factory hands back the same adapter instance on every call.
            pointerDBResAdapter = () => { return resAdapter; };
            // An empty subscriber keeps the event non-null for this constructor. The other
            // constructor adds none, so the null checks before each raise are still needed.
            this.ExtractorEventHandle += (e) => { };
        }
        /// <summary>
        /// Constructors the specified pointer database resource adapter.
        /// </summary>
        /// <param name="pointerDbResAdapter">The pointer database resource adapter.</param>
        public Extractor(Func<DBResAdapter> pointerDbResAdapter)
        {
            // No default subscriber is attached here, so ExtractorEventHandle stays null until a
            // caller subscribes.
            this.pointerDBResAdapter = pointerDbResAdapter;
        }
        private string m_xmlFile;
        /// <summary>
        /// A null or empty value falls back to "sms2.extractor.config", and that default is stored
        /// into the field the first time the property is read.
        /// </summary>
        public string XmlFile
        {
            get
            {
                if (string.IsNullOrEmpty(m_xmlFile))
                {
                    m_xmlFile = "sms2.extractor.config";
                }
                return m_xmlFile;
            }
            set
            {
                this.m_xmlFile = value;
            }
        }


        /// <summary>
        /// Gets the table list.
        /// </summary>
        /// <value>The tables.</value>
        private List<TaskExtractorConfigTable> Tables
        {
            get
            {
                return m_tables;
            }
        }

        private string discSource;
        /// <summary>
        /// The parsed config from the last successful load. IsDatabaseFromSchema, StartExtractor,
        /// ExportFiles and ToXMLFile all read it, and it stays null until a load succeeds.
        /// </summary>
        private TaskExtractorConfig taskExtractorConfig;
        /// <summary>
        /// Copied from IsExternalEncryptDataOn on each LoadConfig. When true, filtered values in
        /// cache-enabled columns are replaced by generated keys, and each key/value pair goes to
        /// EncryptionTable.csv.
        /// </summary>
        private bool m_isExternalEncryptData;

        /// <summary>
        /// Gets or sets the disc source.
        /// </summary>
        /// <value>The disc source.</value>
        public string DiscSource
        {
            get
            {
                return discSource;
            }
            set
            {
                discSource = value;
            }
        }
        /// <summary>
        /// Gets or sets the loader config.
        /// </summary>
        /// <value>The loader config.</value>		
        public string LoaderConfig { get; set; }
        /// <summary>
        /// Factors the I database by schema.
        /// </summary>
        /// <param name="schemaKey">The schema key.</param>
        /// <param name="configReader">The configuration reader.</param>
        /// <returns>IDatabase.</returns>
        IDatabase FactorIDatabaseBySchema(string schemaKey, StreamReader configReader)
        {
            // The using block disposes the caller's reader once the XML text has been read, so the
            // caller must not reuse it.
            using (configReader)
            {
                var xmlBody = configReader.ReadToEnd();
                return this.FactorIDatabaseBySchema(schemaKey, xmlBody);
            }
        }

    
        IDatabase FactorIDatabaseBySchema(string schemaKey, string configXml)
        {
            // The selected key is set before parsing, so the bound schema list reflects the
            // requested key even if parsing then fails.
            schemaListBind.SetSelectedKey(schemaKey);
            IDatabase database;
            try
            {
                // The config is parsed twice: once into the typed object for its settings and
                // tables, and once as an XmlDocument so the raw Connection element can be handed
                // to ResolveConfig.
                taskExtractorConfig = TaskExtractorConfig.FromXML(configXml);
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(configXml);
                XmlElement root = xd.DocumentElement;

                // Only a Connection element that is a direct child of the root is selected.
                XmlNode xn = root.SelectSingleNode("Connection");
                DiscSource = taskExtractorConfig.DiscoveredSource;
                LoaderConfig = taskExtractorConfig.LoaderConfig;

                // The connection type chooses the implementation. Any unlisted type throws
                // NotSupportedException, which the catch below turns into the generic load
                // failure.
                switch (taskExtractorConfig.Connection.Type)
                {
                    case ConnectionType.Sql_Server:
                        database = new SQLServerDatabase();
                        break;
                    case ConnectionType.Oracle:
                        database = new OracleDatabase();
                        break;
                    case ConnectionType.Mysql:
                        database = new MysqlDatabase();
                        break;
                    case ConnectionType.DB2:
                        database = new DB2Database();
                        break;
                    case ConnectionType.POSTGRES:
                        database = new PostgresDatabase();
                        break;
                    case ConnectionType.CSV:
                        database = new CSVDatabase();
                        break;
                    case ConnectionType.AWS:
                        database = new AWSDatabase();
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
                database.ResolveConfig(xn);
                // Tables are replaced, not merged, so loading a second config drops the tables of
                // the first.
                Tables.Clear();
                Tables.AddRange(taskExtractorConfig.Tables);
                xd = null;
                root = null;
            }
            catch (Exception ex)
            {
                // Any failure here is logged with the original exception: XML parsing, an
                // unsupported type, or ResolveConfig. It is then rethrown as a plain Exception
                // carrying only the resource message, with no inner exception attached.
                SOLDERALogger.DEFAULT.Log(Resource.LoadConfigXMLFail, ex);
                throw new Exception(Resource.LoadConfigXMLFail);
            }
            return database;
        }

        IDatabase FactorIDatabaseBySchema(string schemaKey)
        {
            // The schema XML comes from the adapter's schema reader instead of a caller-supplied
            // string.
            using (var dbSchemaListReader = this.pointerDBResAdapter().FactorSchemaReader())
                return FactorIDatabaseBySchema(schemaKey, dbSchemaListReader);
        }

        /// <summary>
        /// Loads the config.
        /// </summary>
        /// <param name="selectedSchemaKey">The selected schema key.</param>
        IDatabase LoadConfig(string selectedSchemaKey)
        {
            // Unlike the string and stream overloads, this overload returns the database without
            // storing it in m_database; FactorIDatabase does that through StartExtractor.
            IDatabase databaseSchema = FactorIDatabaseBySchema(selectedSchemaKey);
            m_isExternalEncryptData = taskExtractorConfig.IsExternalEncryptDataOn;
            return databaseSchema;
        }
        void LoadConfig(string selectedSchemaKey, StreamReader configReader)
        {
            // Stores the factored database directly, so StartExtractorByXML can run
            // OverwriteDBConnection and the export without FactorIDatabase.
            this.m_database = FactorIDatabaseBySchema(selectedSchemaKey, configReader);
            m_isExternalEncryptData = taskExtractorConfig.IsExternalEncryptDataOn;
        }
        void LoadConfig(string selectedSchemaKey, string xmlBody)
        {
            this.m_database = FactorIDatabaseBySchema(selectedSchemaKey, xmlBody);
            m_isExternalEncryptData = taskExtractorConfig.IsExternalEncryptDataOn;
        }

        private static string Decode(string value)
        {
            return value;
        }

        /// <summary>
        /// Determines whether [is database from schema] [the specified database schema].
        /// </summary>
        /// <param name="databaseSchema">The database schema.</param>
        /// <param name="selectedSchemaKey">The selected schema key.</param>
        /// <returns><c>true</c> if [is database from schema] [the specified database schema]; otherwise, <c>false</c>.</returns>
        public bool IsDatabaseFromSchema(IDatabase databaseSchema, string selectedSchemaKey = null)
        {
            // With no database passed in, the config is loaded again for the key, which re-parses
            // it and replaces Tables and taskExtractorConfig.
            if (databaseSchema == null)
                databaseSchema = LoadConfig(selectedSchemaKey);

            // The decision reads the most recently loaded config, not the object passed in. For
            // example, passing an AWSDatabase while the last config is SQL Server returns false.
            ConnectionType connectionType = taskExtractorConfig.Connection.Type;

            if (connectionType == ConnectionType.AWS)
            {
                AWSDatabase resultDatabase = (AWSDatabase)databaseSchema;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Factors the I database.
        /// </summary>
        /// <param name="databaseUI">The database UI.</param>
        /// <param name="selectedSchemaKey">The selected schema key.</param>
        /// <returns>IDatabase.</returns>
        public IDatabase FactorIDatabase(IDatabase databaseUI, string selectedSchemaKey = null)
        {
            // Choice order is: the schema database when the config type is AWS, then databaseUI,
            // then the schema database. For example, a SQL Server config with a non-null
            // databaseUI uses databaseUI, while the same config with a null databaseUI uses the
            // database built from the schema.
            IDatabase resultDatabase = null;

            IDatabase databaseSchema = LoadConfig(selectedSchemaKey);
            if (IsDatabaseFromSchema(databaseSchema, null))
                resultDatabase = databaseSchema;

            resultDatabase = resultDatabase ?? databaseUI;
            resultDatabase = resultDatabase ?? databaseSchema;

            // Login overrides are applied to whichever database was chosen, including one supplied
            // by the UI.
            OverwriteDBConnection(resultDatabase);

            return resultDatabase;
        }

        /// <summary>
        /// Overwrites the DB connection.
        /// </summary>
        /// <param name="m_database">The m_database.</param>
        void OverwriteDBConnection(IDatabase m_database)   //if .extractor has connection info above, the overwrite it.
        {
            // Each override applies only when its value is set. Integrated security applies only
            // when it is true.
            if (_databaseLogin.HostName != null)
            {
                m_database.SetHostName(_databaseLogin.HostName);
            }
            if (_databaseLogin.Catalog != null)
            {
                m_database.SetCatalog(_databaseLogin.Catalog);
            }
            if (_databaseLogin.LoginUserName != null)
            {
                m_database.SetUserID(_databaseLogin.LoginUserName);
            }
            if (_databaseLogin.LoginPassword != null)
            {
                m_database.SetPassword(_databaseLogin.LoginPassword);
            }
            if (_databaseLogin.IsIntegratedLogin)
            {
                m_database.SetIntegratedSecurity(true);
            }
            if (_databaseLogin.PortNumber != null)
            {
                // Convert.ToInt32 throws FormatException for an empty or non-numeric port string.
                m_database.SetPort(Convert.ToInt32(_databaseLogin.PortNumber));
            }

        }
        /// <summary>
        /// Exports and upload.
        /// </summary>
        /// <returns>System.String.</returns>
        string ExportAndUpload()
        {
            // The stopwatch covers the export and the zip but stops before the upload, so the
            // elapsed time in the Finished event leaves out FTP time.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            if (ExtractorEventHandle != null)
            {
                ExtractorEventHandle(new ExtractorActionEventArgs());
            }

            // The session stays open only around ExportFiles; zipping and uploading happen after
            // it is closed. If ExportFiles throws, the using block disposes the session and the
            // exception propagates, so no zip or upload takes place.
            using (var session = m_database.GetSqlSession())
            {
                session.Open();
                ExportFiles();   //Export File to the Local
                session.Close();
            }

            // ZipFiles returns the configured output path even when zipping is disabled, and that
            // path is what this method returns.
            string outFile = ZipFiles();   //Zip File

            watch.Stop();
            // An upload happens only when FTP or SFTP is selected. Upload reports its own failures
            // through events instead of throwing, so Finished is still raised afterwards.
            if (_ftpAction.IsSFTPSelected || _ftpAction.IsFTPSelected)
            {
                Upload();
            }
            if (ExtractorEventHandle != null)
            {
                ExtractorEventHandle(
                        new ExtractorActionEventArgs(
                                ExtractorState.Finished, watch.Elapsed)
                            );
            }

            return outFile;
        }


        /// <summary>
        /// Starts the extractor by XML.
        /// </summary>
        /// <param name="xmlBody">The XML body.</param>
        /// <returns>System.String.</returns>
        public string StartExtractorByXML(string xmlBody)
        {
            // Loads the config from the given XML with no schema key, applies the login overrides
            // and runs the export. Unlike StartExtractor, it neither adds the FNMS session-start
            // script nor applies the AWS or UI database precedence.
            LoadConfig(null, xmlBody);
            OverwriteDBConnection(m_database);
            return ExportAndUpload();
        }
        /// <summary>
        /// Starts the extractor.
        /// </summary>  
        /// <param name="databaseUI">The database ui.</param>
        /// <param name="selectedSchemaKey">The selected schema key.</param>
        public void StartExtractor(IDatabase databaseUI, string selectedSchemaKey = null)
        {
            // FactorIDatabase reloads the config, so each call starts with a fresh SessionStart
            // list and the FNMS script added below is not duplicated across runs.
            m_database = FactorIDatabase(databaseUI, selectedSchemaKey);
       
            // The FNMS script is added when the tenant id or the status option is non-blank after
            // trimming.
            if(torsatra.Common.Util.CommonUtil.GetObjTranNull<string>(_zipOutputRule.FNMSTenantUID).Trim().Length >0 || torsatra.Common.Util.CommonUtil.GetObjTranNull<string>(_zipOutputRule.FNMSComplianceComputerStatusID).Trim().Length >0)
			{
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Read FNMSSessionStart.sql...");

                // ReadResourceFile returns an empty string if the embedded resource is missing, so
                // in that case an empty statement is appended.
                var fnmsSessionStartSql = this.ReadResourceFile("soldera.Extractor.FNMSSessionStart.sql");
                // Added to the loaded config's SessionStart list, so ExportFiles runs it, after
                // placeholder substitution by ReplaceSessionStartSql, before every table.
                this.taskExtractorConfig.SessionStart.Add(fnmsSessionStartSql);
			}
            this.ExportAndUpload();
        }


        /// <summary>
        /// Reads an embedded resource of this type's assembly as UTF-8 text. A missing resource
        /// yields an empty string instead of an exception.
        /// </summary>
        private string ReadResourceFile(string resourceUri)
        {
            var asembly = this.GetType().Assembly;
            var sql = string.Empty;
            using (var stream = asembly.GetManifestResourceStream(resourceUri))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        sql = reader.ReadToEnd();
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// Gets the upload action
        /// </summary>
        public System.Action ExposeUploadAction()
        {
            // The delegate is bound to this instance, so it uses the FTP and zip settings current
            // at the time it is invoked.
            return new System.Action(this.Upload);
        }

        void Upload()
        {
            // The handler is given this extractor through Process, so its progress callback can
            // raise ExtractorEventHandle on it.
            FTPEventHandler handle = new ExtractorFTPEventHandler();
            torsatra.Common.Util.FTP ftp = null;
            // Process must run before the client gets the handler, because Handle reads the
            // extractor stored by this call.
            handle.Process(this);
            // Tell UI FTPBegin
            if (ExtractorEventHandle != null)
            {
                ExtractorEventHandle(
                        new ExtractorActionEventArgs(OutputFileName, ExtractorState.FTPBegin)
                            );
            }
            // SFTP is tried first, then FTP, and each client is wrapped in ExtractorFTPClient.
            try
            {
                if (_ftpAction.IsSFTPSelected)
                {
                    ftp = new ExtractorFTPClient(new SFTPClient());

                }
                else if (_ftpAction.IsFTPSelected)
                {
                    ftp = new ExtractorFTPClient(new FTPClient());


                }
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException while creating the client is reported as a missing
                // transport config file, and the upload is dropped without throwing.
                if (ExtractorEventHandle != null)
                {
                    ExtractorEventHandle(
                                new ExtractorActionEventArgs(Resource.MissTransportationConfigFile, ExtractorState.FTPExcepted));
                }
                return;
            }

            try
            {
                // The steps run in this order: set credentials and the progress handler, connect,
                // upload the file named by InvokeOutputName from InvokeOutputDir, and close.
                ftp.Login(_ftpAction.LoginUserName, _ftpAction.LoginPassword);
                ftp.SetHandler(handle);
                ftp.Connect();
                ftp.Upload(_zipOutputRule.InvokeOutputDir, _zipOutputRule.InvokeOutputName);
                ftp.Close();
                if (ExtractorEventHandle != null)
                {
                    ExtractorEventHandle(
                            new ExtractorActionEventArgs(_zipOutputRule.InvokeOutputName , ExtractorState.FTPEnd)
                                );
                }
            }
            catch (Exception ex)
            {

                // Any failure is logged in full, but only the text before the first '\r' of the
                // message goes into the FTPExcepted event. The exception is not rethrown, so the
                // export still completes.
                SOLDERALogger.DEFAULT.Log(Resource.FailToUploadToFtpServer, ex);
                string[] messages = ex.Message.Split('\r');
                if (ExtractorEventHandle != null)
                {
                    ExtractorEventHandle(
                                new ExtractorActionEventArgs(Resource.FailToUploadToFtpServer+(messages.Length>0?messages[0]:""),ExtractorState.FTPExcepted)
                                    );
                }
        
                if (ftp != null)
                {
                    // The client is closed here as well, since the Close in the try block was
                    // skipped by the exception.
                    ftp.Close();
                    ftp = null;
                }
            }
        }


		/// <summary>
		/// Fills the ${fnmsTenantUID} and ${fnmsComplianceComputerStatusID} placeholders of a
		/// session-start script, matching them case-insensitively. It runs again for each table on
		/// the original text from the config.
		/// </summary>
		string ReplaceSessionStartSql(string sourceScript)
		{
			var tenantUID = torsatra.Common.Util.CommonUtil.GetObjTranNull<string>(this._zipOutputRule.FNMSTenantUID).Trim();
			if(!string.IsNullOrEmpty(tenantUID))
			{
				// Single quotes are doubled so the tenant id can sit inside a SQL string literal;
				// for example, ab'c becomes ab''c. When the tenant id is blank, its placeholder is
				// left in the script.
				tenantUID = torsatra.Common.Util.CommonUtil.IgnoreCaseReplace(tenantUID, "'", "''");
				sourceScript  = torsatra.Common.Util.CommonUtil.IgnoreCaseReplace(sourceScript, "${fnmsTenantUID}", tenantUID);
			}

			var statusOptionStr = torsatra.Common.Util.CommonUtil.GetObjTranNull<string>(this._zipOutputRule.FNMSComplianceComputerStatusID).Trim();
            // A blank option, or the literal ${fnmsStatusId} in any case, replaces the placeholder
            // with a single row that sets @ComplianceComputerStatusIDOptionsOn to '0'.
            if (string.IsNullOrEmpty(statusOptionStr) || statusOptionStr.ToUpper() == "${fnmsStatusId}".ToUpper())
            {
                sourceScript = torsatra.Common.Util.CommonUtil.IgnoreCaseReplace(sourceScript, "${fnmsComplianceComputerStatusID}", "union all\r\nselect '@ComplianceComputerStatusIDOptionsOn' as [name], '0' as [value]");
            }
            else
            {
                // Quotes are doubled before parsing, so a token containing a quote then fails the
                // integer check below.
                statusOptionStr = torsatra.Common.Util.CommonUtil.IgnoreCaseReplace(statusOptionStr, "'", "''");

                // Both the keys and the lookups are upper-cased, so names match in any case; for
                // example, "active" becomes "1". Tokens that are not names are kept as they are
                // and must parse as Int32.
                var mapOption = new Dictionary<String, String>() {  {"NULL".ToUpper(),"-1"},
                                                                    {"Active".ToUpper(),"1"},
                                                                    {"Ignored".ToUpper(),"2"},
                                                                    {"Dummy".ToUpper(),"3"},
                                                                    {"Archived".ToUpper(),"4"}};
                // The option is split on commas and empty entries are dropped. Tokens are not
                // trimmed, so in "1, Active" the token " Active" matches no name and fails the
                // integer check.
                var strArray = statusOptionStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strArray.Length; i++)
                {
                    strArray[i] = strArray[i];

                    if (mapOption.ContainsKey(strArray[i].ToUpper()))
                    {
                        strArray[i] = mapOption[strArray[i].ToUpper()];
                    }
                }

                // Duplicates are removed after names have been mapped, so "1,Active" leaves a
                // single "1".
                strArray = strArray.Distinct().ToArray();
                // The limit of five counts distinct values after name mapping, so "1,Active"
                // counts once: NULL and at most four ids, one per slot below.
                if (strArray.Count(i => i != "-1") > 4)
                {
                    throw new Exception("-FNMSSTATUSID can not contains more than 5 values:" + statusOptionStr);
                }
                // Any token that is still not an Int32 aborts the session-start SQL with an
                // exception that quotes the whole option.
                if (strArray.Any(i =>
                     {
                         Int32 tmp;
                         return !Int32.TryParse(i, out tmp);
                     }))
                {
                    throw new Exception("-FNMSSTATUSID contains invalid values:" + statusOptionStr);
                }

                var valueList = new List<String>();
                // Slot 0 holds "-1" when NULL was among the options and "0" otherwise.
                valueList.Add(strArray.Any(i => i == "-1") ? "-1" : "0");

                var strArrayWithoutNull = strArray.Where(i => i != "-1").ToArray();

                // Slots 1 to 4 take the non-NULL ids in their order after Distinct, and any unused
                // slot gets the literal "-11".
                for (int nullIndex = 1; nullIndex < 5; nullIndex++)
                {
                    if (nullIndex <= strArrayWithoutNull.Length)
                    {
                        valueList.Add(strArrayWithoutNull[nullIndex - 1]);
                    }
                    else
                    {
                        valueList.Add("-11");
                    }
                }

                // Each slot becomes a "union all" row named @ComplianceComputerStatusID0 to 4,
                // followed by OptionsOn set to '1'. For example, "Active,NULL" maps to ["1","-1"]
                // and gives the slots -1, 1, -11, -11, -11.
                var statusOptionSql = String.Join("\r\n", valueList.Select((v, i) => "union all\r\nselect '@ComplianceComputerStatusID" + i + "' as [name], '" + v + "' as [value]")) + "\r\nunion all\r\nselect '@ComplianceComputerStatusIDOptionsOn' as [name], '1' as [value]";

                sourceScript = CommonUtil.IgnoreCaseReplace(sourceScript, "${fnmsComplianceComputerStatusID}", statusOptionSql);
            }


			return sourceScript;
		}

		string ReplaceSessionEndSql(string sourceScript)
		{
			return sourceScript;
		}

        /// <summary>
        /// Export Files
        /// </summary>
        void ExportFiles()
        {
            // A single filter manager is fetched for the whole pass and shared by every table.
            var manager = this.pointerDBResAdapter().FactorFilterManager();
            OutFilesNames.Clear();

            FTFormatter format = new FTFormatter();
            format.Delimiter = ",";
            format.TextQualifier = "\"";
            // Path of the key/value file. It is only created when external encryption is on,
            // because the writer gets a null path otherwise.
            string outputPath = Path.Combine(_zipOutputRule.InvokeOutputDir, "EncryptionTable.csv");
            // One key generator serves every table, so keys do not repeat across tables even
            // though each table keeps its own value-to-key map.
            Int32KeyGenerator keyGenerator = new Int32KeyGenerator();

            // Cleared here so the warnings in ZipFiles list only the empty tables from this pass.
            this.emptyOutputListOfTableType.Clear();
            string nullValueKey = "";

            using (EncryptionWriter encryptionFtTableWriter = new EncryptionWriter(m_isExternalEncryptData ? outputPath : null, format))
            {
                List<String> finalScriptList = new List<string>();

                // Begin scripts run once, before any table.
                for (int j = 0; j < this.taskExtractorConfig.BeginScripts.Count; ++j)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    m_database.ExecuteNonQuery(taskExtractorConfig.BeginScripts[j]);
                    sw.Stop();
                    SOLDERALogger.DEFAULT.InfoFormat(Resource.ScriptExecute, j, sw.Elapsed.Duration().ToString());
                }


                foreach (var te in Tables)
                {

                    // Session-start statements run again before every table, each time with
                    // placeholders substituted afresh.
                    for(int j = 0; j < this.taskExtractorConfig.SessionStart.Count; ++j)
                    {
                        var sw = new Stopwatch();
                        sw.Start();
                        var sessionStartSql = this.ReplaceSessionStartSql(this.taskExtractorConfig.SessionStart[j]);

                        SOLDERALogger.DEFAULT.DebugFormat("Execute SessionStart SQL:{0}", sessionStartSql);
                         m_database.ExecuteNonQuery(sessionStartSql);
                        sw.Stop();
                        SOLDERALogger.DEFAULT.InfoFormat("Execute SessionStart,Table=[{0}], Index = {1}, Elapsend={2}.", te.TableType, j, sw.Elapsed.Duration().ToString());
                        
                    }
                    this.ExtractOneDataTable(manager, format, keyGenerator, nullValueKey, encryptionFtTableWriter, finalScriptList, te);

                }

                // Final scripts collected from the tables run after all tables are exported, then
                // the config-level FinalScripts. The logged index restarts at 0 for each list.
                for (int j = 0; j < finalScriptList.Count; ++j)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    m_database.ExecuteNonQuery(finalScriptList[j]);
                    sw.Stop();
                    SOLDERALogger.DEFAULT.InfoFormat(Resource.ScriptExecute, j, sw.Elapsed.Duration().ToString());
                }
                for (int j = 0; j < this.taskExtractorConfig.FinalScripts.Count; ++j)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    m_database.ExecuteNonQuery(taskExtractorConfig.FinalScripts[j]);
                    sw.Stop();
                    SOLDERALogger.DEFAULT.InfoFormat(Resource.ScriptExecute, j, sw.Elapsed.Duration().ToString());
                }
            }
        }

        void ExtractOneDataTable(FilterManager manager, FTFormatter format, Int32KeyGenerator keyGenerator, string nullValueKey, EncryptionWriter encryptionFtTableWriter, List<string> finalScriptList, TaskExtractorConfigTable te)
        {
            // A filter chain is set up only for tables the manager knows, matched by the
            // lower-cased table type.
            if (manager.CheckTable(te.TableType.ToString().ToLower()))
            {
                manager.InitFilterChain(te.TableType.ToString().ToLower());
            }
            // The table's stored procedure runs first. If it fails, a Fault event is raised and
            // the exception is rethrown, which stops the whole pass.
            if (!string.IsNullOrEmpty(te.StoredProcedureString))
            {
                try
                {
                    m_database.ExecuteStoredProcedure(te.StoredProcedureString);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Log(Resource.ExecuteStoredProcedureFail + te.StoredProcedureString, ex);
                    if (ExtractorEventHandle != null)
                    {
                        ExtractorEventHandle(new ExtractorActionEventArgs(te.TableType, ExtractorState.Fault));
                    }
                    throw;
                }
            }
            // Per-table scripts run after the stored procedure and before the table query.
            for (int j = 0; j < te.Script.Count; ++j)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                m_database.ExecuteNonQuery(te.Script[j]);
                sw.Stop();
                SOLDERALogger.DEFAULT.InfoFormat(Resource.ScriptExecute, j, sw.Elapsed.Duration().ToString());
            }

            if (ExtractorEventHandle != null) // Tell UI ExportStarted
            {
                ExtractorEventHandle(new ExtractorActionEventArgs(te.TableType, ExtractorState.ExportStarted));
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();
            int readIndex = 0;
            IDataReader reader = null;
            try
            {
                // The query is wrapped in DAOHelper.RetryAction with the argument 5. If it still
                // fails, a Fault event is raised and the exception is rethrown.
                reader = DAOHelper.RetryAction(() => m_database.ExecuteReader(te.SQL), 5);
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Log(Resource.ExecuteReaderFail + te.SQL, ex);
                if (ExtractorEventHandle != null)
                {
                    ExtractorEventHandle(new ExtractorActionEventArgs(te.TableType, ExtractorState.Fault));
                }
                throw;
            }
            // Rows are buffered here and flushed to the writer in batches.
            IList<FTRow> ftRows = new List<FTRow>();

            List<int> dateTypeColumns = new List<int>(), fieldList = new List<int>(), encList = new List<int>();
            TextWriter csvTextWriter = null;
            FTWriter ftWriter = null;
            try
            {
                int fileIndex = 0;
                string outputFileName = "";
                ExprHandlers exprHandlers = new ExprHandlers();
                // tmpDictionary maps values to encryption keys, and valuesDictionory caches filter
                // results for cache-enabled columns. Both live for one table only.
                Dictionary<string, string> tmpDictionary = new Dictionary<string, string>();
                Dictionary<string, string> valuesDictionory = new Dictionary<string, string>();
                IDictionary<int, bool> fieldCacheMap = null;
                bool isFiled = false;
                while (DAOHelper.RetryAction(() => reader.Read(), 5))
                {
                    isFiled = true;
                    FTRow ftRow = new FTRow();

                    // The first row opens output file 0 and writes its header, which also fills
                    // fieldList and dateTypeColumns for the whole table.
                    if (readIndex == 0)
                    {
                        outputFileName = OutputFilePath + "\\" + te.GetOutputFileName(readIndex);
                        OutFilesNames.Add(outputFileName);
                        csvTextWriter = new StreamWriter(outputFileName, false, Encoding.UTF8);
                        ftWriter = new FTWriter(csvTextWriter, format);
                        this.CreateTableHead(manager, te, readIndex, reader, fieldList, dateTypeColumns, ftWriter, out fieldCacheMap);
                    }
                    else if (te.MaxLine > 0 && readIndex % te.MaxLine == 0)
                    {
                        // Splits the output every MaxLine rows. For example, with MaxLine 1000,
                        // row 1000 opens file 1 and row 2000 opens file 2; rows still buffered are
                        // flushed to the old file before it is closed.
                        fileIndex = readIndex / te.MaxLine;
                        outputFileName = OutputFilePath + "\\" + te.GetOutputFileName(fileIndex);
                        OutFilesNames.Add(outputFileName);
                        if (ftRows.Count > 0)
                        {
                            ftWriter.WriteRow(ftRows);
                            ftRows = new List<FTRow>();
                        }
                        CloseTextWriter(csvTextWriter);
                        CloseFTWriter(ftWriter);
                        csvTextWriter = new StreamWriter(outputFileName, false, Encoding.UTF8);
                        ftWriter = new FTWriter(csvTextWriter, format);
                        // Each split file gets its own header. readIndex is non-zero here, so
                        // fieldList and the date columns are not added to again, but fieldCacheMap
                        // is rebuilt.
                        this.CreateTableHead(manager, te, readIndex, reader, fieldList, dateTypeColumns, ftWriter, out fieldCacheMap);
                    }
                    // encList refers to the same list object as fieldList.
                    encList = fieldList;
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        // Date columns are formatted as yyyy-MM-dd HH:mm:ss. A DBNull value is not
                        // null and turns into an empty string through ToString.
                        object val = reader[i];
                        string strVal = "";
                        if (val != null)
                            strVal = (dateTypeColumns.Contains(i) ? string.Format("{0:yyyy-MM-dd HH:mm:ss}", val) : Decode(val.ToString()));
                        // Trailing NUL characters are stripped from every value.
                        strVal = strVal.TrimEnd('\0');
                        // Columns accepted by CheckField go through manager.Process. For
                        // cache-enabled columns the result is remembered, so a repeated value is
                        // processed only once per table.
                        if (encList.Contains(i))
                        {
                            if (fieldCacheMap[i])
                            {
                                if (valuesDictionory.ContainsKey(strVal))
                                {
                                    strVal = valuesDictionory[strVal];
                                }
                                else
                                {
                                    var retVal = manager.Process(strVal);
                                    valuesDictionory[strVal] = retVal;
                                    strVal = retVal;
                                }
                            }
                            else
                            {
                                strVal = manager.Process(strVal);
                            }
                        }

                        // The processed value is bound for expressions before the hidden-column
                        // check, so hidden columns can still feed computed fields.
                        exprHandlers.Binder.SetParamValue(reader.GetName(i), strVal);
                        if (te.IsHiddenFiled(reader.GetName(i)))
                            continue;
                        // With external encryption on, a cache-enabled column's value is swapped
                        // for a key, and the key/value row is written to the encryption table only
                        // the first time that value appears in this table.
                        if (m_isExternalEncryptData && encList.Contains(i))
                        {
                            if (fieldCacheMap[i])
                            {
                                String key;
                                bool isNewKey = true;
                                if (strVal == null)
                                {
                                    key = nullValueKey;
                                    isNewKey = false;
                                }
                                else if (tmpDictionary.ContainsKey(strVal))
                                {
                                    key = tmpDictionary[strVal];
                                    isNewKey = false;
                                }
                                else
                                {
                                    key = keyGenerator.GenNextThreadSafety();
                                    tmpDictionary[strVal] = key;
                                }

                                ftRow.Add(key);
                                if (isNewKey)
                                    encryptionFtTableWriter.WriteRow(new FTRow { key, strVal });


                            }
                            else
                            {
                                ftRow.Add(strVal);
                            }
                        }
                        else
                        {
                            ftRow.Add(strVal);
                        }
                    }
                    // Computed fields are added after the reader's columns, in the same order as
                    // their header names.
                    foreach (TaskLoaderConfigTableField field in te.Fields)
                    {
                        if (IsValidExpression(field.Expression))
                        {
                            ftRow.Add(exprHandlers.Binder.Invoke<String>(field.Expression));
                        }
                    }
                    ftRows.Add(ftRow);
                    // Because readIndex starts at 0, the first row is flushed alone; after that,
                    // rows 1 to 5000 are flushed at readIndex 5000, and so on. Each flush also
                    // raises a progress event.
                    if (readIndex % 5000 == 0)
                    {
                        ftWriter.WriteRow(ftRows);
                        ftRows = new List<FTRow>();
                        if (ExtractorEventHandle != null)
                        {
                            ExtractorEventHandle(new ExtractorActionEventArgs(te.TableType, ExtractorState.Exporting, readIndex));
                        }
                    }
                    readIndex++;
                }
                // Rows left in the buffer are flushed. If the query returned no rows at all, a
                // file holding only the header is written.
                if (ftRows.Count > 0)
                    ftWriter.WriteRow(ftRows);
                else if (!isFiled)
                {
                    outputFileName = OutputFilePath + "\\" + te.GetOutputFileName(readIndex);
                    csvTextWriter = new StreamWriter(outputFileName, false, Encoding.UTF8);
                    ftWriter = new FTWriter(csvTextWriter, format);
                    // With no rows, the header still comes from the reader's schema table, and
                    // file index 0 is used because readIndex is 0.
                    this.CreateTableHead(manager, te, readIndex, reader, fieldList, dateTypeColumns, ftWriter, out fieldCacheMap);
                    ftWriter.WriteRow(ftRows);
                }
                // The reader and the writers are closed before the table's end scripts run.
                reader.Close();
                CloseTextWriter(csvTextWriter);
                CloseFTWriter(ftWriter);
                for (int j = 0; j < te.EndScript.Count; ++j)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    m_database.ExecuteNonQuery(te.EndScript[j]);
                    sw.Stop();
                    SOLDERALogger.DEFAULT.InfoFormat(Resource.ScriptExecute, j, sw.Elapsed.Duration().ToString());
                }

               // The table's final scripts are deferred until ExportFiles has exported every
               // table.
               finalScriptList.AddRange(te.FinalScript);
            }
            finally
            {
                // On an exception the open writers are closed here before the error propagates.
                if (csvTextWriter != null) CloseTextWriter(csvTextWriter);
                if (ftWriter != null) CloseFTWriter(ftWriter);
            }
            if (ExtractorEventHandle != null)
            {
                ExtractorEventHandle(new ExtractorActionEventArgs(te.TableType, ExtractorState.Exporting, readIndex));
            }
            watch.Stop();
            if (ExtractorEventHandle != null)  //// Tell UI ExportFinished
            {
                ExtractorEventHandle(
                                new ExtractorActionEventArgs(te.TableType
                                                , ExtractorState.ExportFinished
                                                , readIndex
                                                , watch.Elapsed));
            }
            // Tables that produced no rows are recorded so ZipFiles can log a warning for each.
            if (readIndex == 0)
            {
                emptyOutputListOfTableType.Add(te.TableType);
            }

        }

        private void CloseFTWriter(FTWriter ftWriter)
        {
            if (ftWriter != null)
                ftWriter.Dispose();
        }


        private void CloseTextWriter(TextWriter csvTextWriter)
        {
            if (csvTextWriter != null)
            {
                // The writer is closed and then disposed.
                csvTextWriter.Close();
                csvTextWriter.Dispose();
            }
        }

        /// <summary>
        /// Builds the header row from the reader's schema table. The schema row index j is used as
        /// the column index in the row loop, so both skip hidden columns the same way. fieldList
        /// and the date columns are filled only for the first file, while fieldCacheMap is rebuilt
        /// for every file.
        /// </summary>
        void CreateTableHead(FilterManager manager, TaskExtractorConfigTable te, int readIndex, IDataReader reader, List<int> fieldList, List<int> datetypeColumns, FTWriter ftWriter, out IDictionary<int, bool> fieldCacheMap)
        {
            string tableName = te.TableType.ToString().ToLower();
            string[] cacheFileds = manager.GetCacheFields(tableName);
            fieldCacheMap = new Dictionary<int, bool>();
            using (DataTable schema = reader.GetSchemaTable())
            {
                FTRow ftRow = new FTRow();
                for (int j = 0; j < schema.Rows.Count; ++j)
                {
                    DataRow row = schema.Rows[j];
                    if (te.IsHiddenFiled(row["ColumnName"].ToString()))
                        continue;
                    string filedName = row["ColumnName"].ToString().ToLower();
                    if (manager.CheckField(filedName, tableName))
                    {
                        if (readIndex == 0)
                            fieldList.Add(j);
                        // A filtered column is cache-enabled when its lower-cased name appears in
                        // the manager's cache fields for this table.
                        fieldCacheMap[j] = cacheFileds.Contains(filedName);
                    }
                    ftRow.Add(row["ColumnName"].ToString());
                    if (readIndex == 0)
                    {
                        // Date columns are found by comparing the DataType's string form with
                        // "System.DateTime".
                        if (row["DataType"].ToString().Equals("System.DateTime"))
                            datetypeColumns.Add(j);
                    }
                }
                foreach (TaskLoaderConfigTableField l2Gfiled in te.Fields)
                {
                    if (IsValidExpression(l2Gfiled.Expression))
                    {
                        ftRow.Add(l2Gfiled.Name);
                    }
                }
                ftWriter.WriteRow(ftRow);
            }
        }

        /// <summary>
        /// Turns FTP progress into extractor events. Process must bind the extractor before Handle
        /// can read it.
        /// </summary>
        private class ExtractorFTPEventHandler : FTPEventHandler
        {
            private Object o;

            private float progress;
            public void Handle(FTPEvent e)
            {
                // Progress is the ratio rounded to two decimals, times 100. For example, 1234 of
                // 5000 gives 0.2468, which rounds to 0.25 and yields 25.
                progress = (float)Math.Round((double)e.Progress / (double)e.Size, 2) * 100;

                var eventArg = new ExtractorActionEventArgs(
                                   ((Extractor)o).OutputFileName
                                   , ExtractorState.FTPUploading, (int)progress);
                eventArg.FTPEvent = e;
                var handler = ((Extractor)o).ExtractorEventHandle;
                if (handler != null)
                    handler(eventArg);
            }

            public void Process(object o)
            {
                this.o = o;
            }
        }


        String ZipFiles()
        {
            var outputFile = this._zipOutputRule.InvokeOutputPath;
            // When zipping is disabled, the path is returned without building an archive, and the
            // CSV files stay on disk.
            if (!this._zipOutputRule.IsEnabled)
            {
                return outputFile;
            }
            using (ZipUtil zipUtil = new ZipUtil(outputFile))
            {
                foreach (TaskExtractorConfigTable f in Tables)
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    // For each table, file index 0 is zipped and deleted, then indexes 1, 2 and so
                    // on until the first one that is missing. A missing index 0 is logged and that
                    // table is skipped.
                    string filePath = Path.Combine(OutputFilePath, f.GetOutputFileName(0));
                    if (!File.Exists(filePath))
                    {
                        SOLDERALogger.DEFAULT.Log(string.Format(Resource.FileBeingZipNotExists, filePath));
                        continue;
                    }
                    zipUtil.ZipFiles(filePath);
                    File.Delete(filePath);
                    int x = 1;
                    for (x = 1; x > 0; x++)
                    {
                        filePath = Path.Combine(OutputFilePath, f.GetOutputFileName(x));
                        if (File.Exists(filePath))
                        {
                            zipUtil.ZipFiles(filePath);
                            File.Delete(filePath);
                        }
                        else
                        {
                            x = -1;
                            break;
                        }
                    }
                    watch.Stop();
                    if (ExtractorEventHandle != null)  //// Tell UI CompressFinished
                    {
                        ExtractorEventHandle(
                                       new ExtractorActionEventArgs(f.TableType
                                                       , ExtractorState.CompressFinished
                                                       , watch.Elapsed));
                    }
                }
                // Writes the copy of the config with passwords removed to the temporary queries
                // file, which is added to the archive at the end of this block.
                ToXMLFile();
                foreach (var tableType in this.emptyOutputListOfTableType)
                {
                    SOLDERALogger.DEFAULT.WarnFormat(Resource.OutputForTableTypeIsEmpty, tableType);
                }

                // The encryption table is zipped only when external encryption is on, but it is
                // deleted whenever it exists.
                String encryptionTableFilePath = Path.Combine(OutputFilePath, "EncryptionTable.csv");
                if (m_isExternalEncryptData)
                    zipUtil.ZipFiles(encryptionTableFilePath);
                if (File.Exists(encryptionTableFilePath))
                    File.Delete(encryptionTableFilePath);

                // Extra files are added after the table files; a missing one throws and ends the
                // zip step.
                ZipAppendFiles(zipUtil, AppendFileNames);

                zipUtil.ZipFiles(GetExtractorConfigFile());
             
            }

            return outputFile;
        }

        /// <summary>
        /// Each ';'-separated entry is tried as given, then relative to OutputFilePath. If neither
        /// path exists, the error is logged and thrown.
        /// </summary>
        private void ZipAppendFiles(ZipUtil zipUtil, string appendFiles)
        {
            if (string.IsNullOrEmpty(appendFiles))
                return;

            var list = appendFiles.Split(';');
            for (int i = 0; i < list.Length; i++)
            {
                var file = list[i];
                if (!System.IO.File.Exists(file))
                {
                    file = Path.Combine(OutputFilePath, list[i]);
                }

                if (!System.IO.File.Exists(file))
                {
                    var ex = string.Format("The files of AP parameter doesn't exists->[{0}][{1}]", list[i], file);

                    SOLDERALogger.DEFAULT.Error(ex);
                    throw new Exception(ex);
                }

                zipUtil.ZipFiles(file);
                SOLDERALogger.DEFAULT.InfoFormat("Append the file->{0}", file);
            }
        }

        string GetExtractorConfigFile()
        {
            // The same temporary path is written by ToXMLFile and later added to the archive by
            // ZipFiles.
            return Path.GetTempPath() + @"\queries.txt";
        }

        /// <summary>
        /// To the XML file.
        /// </summary>
        public void ToXMLFile()
        {
            string outputFilePath = GetExtractorConfigFile();
            // FileMode.Create overwrites any earlier file at this path.
            using (StreamWriter writer = new StreamWriter(new FileStream(outputFilePath, FileMode.Create)))
            {
                // A round trip through XML makes a separate copy, so removing passwords does not
                // change the live config.
                var taskExtractorConfigCopy = TaskExtractorConfig.FromXML(TaskExtractorConfig.ToXML(this.taskExtractorConfig));
                taskExtractorConfigCopy.Connection.ConnectAsPassword = "";

                // A snapshot of the keys is iterated so that removing settings does not disturb
                // the loop; any key named "password", in any letter case, is dropped.
                var keys = taskExtractorConfigCopy.Connection.Settings.Keys.ToList();
                for (var i = 0; i < keys.Count; ++i)
                {
                    if (string.Equals(keys[i], "password", StringComparison.OrdinalIgnoreCase))
                        taskExtractorConfigCopy.Connection.Settings.Remove(keys[i]);
                }

                if (m_isExternalEncryptData)
                {
                    // With external encryption on, an EncryptionTable entry is put first, with the
                    // same ID and ENCRYPTED_VAL columns that EncryptionWriter writes as its
                    // header.
                    taskExtractorConfigCopy.Tables.Insert(0,
                        new TaskExtractorConfigTable()
                        {
                            TableType = "EncryptionTable",
                            Fields = new System.ComponentModel.BindingList<TaskLoaderConfigTableField>()
                                     {
                                         new TaskLoaderConfigTableField(){ FileColumnName = "ID"},
                                         new TaskLoaderConfigTableField(){ FileColumnName = "ENCRYPTED_VAL"}
                                     }
                        });
                }

                writer.Write(TaskExtractorConfig.ToXML(taskExtractorConfigCopy));
            }
        }

        /// <summary>
        /// Filled during the export, cleared at the start of ExportFiles, and read by ZipFiles to
        /// log warnings.
        /// </summary>
        private List<string> emptyOutputListOfTableType = new List<string>();

        /// <summary>
        /// Wraps the optional key/value CSV. A non-empty path turns it on; otherwise WriteRow and
        /// Dispose do nothing to any file.
        /// </summary>
        private class EncryptionWriter : IDisposable
        {
            Boolean m_isExternalEncryptData;
            StreamWriter encryptionTextTableWriter;
            FTWriter encryptionFtTableWriter;
            public EncryptionWriter(String encryptionTableFilePath, FTFormatter format)
            {
                if (!string.IsNullOrEmpty(encryptionTableFilePath))
                    m_isExternalEncryptData = true;

                if (m_isExternalEncryptData)
                {
                    encryptionTextTableWriter = new StreamWriter(encryptionTableFilePath, false, Encoding.UTF8);
                    encryptionFtTableWriter = new FTWriter(encryptionTextTableWriter, format);
                    // The header row is written as soon as the file is created, so the file has a
                    // header even when no key is generated.
                    encryptionFtTableWriter.WriteRow(new FTRow { "ID", "ENCRYPTED_VAL" });
                }
            }

            public void WriteRow(FTRow ftRow)
            {
                if (m_isExternalEncryptData)
                    encryptionFtTableWriter.WriteRow(ftRow);
            }

            public void Dispose()
            {
                // The formatted writer is disposed before the stream writer it was built on.
                if (encryptionFtTableWriter != null)
                    encryptionFtTableWriter.Dispose();

                if (encryptionTextTableWriter != null)
                    encryptionTextTableWriter.Dispose();
            }
        }

        /// <summary>
        /// Determines whether [is invalid file name] [the specified file name].
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if [is invalid file name] [the specified file name]; otherwise, <c>false</c>.</returns>
        public bool RegexIsInvalidFileName(String fileName)
        {
            // Delegates the file-name check to ZipOutputRule's IsInvalidFileName.
            return ZipOutputRule.IsInvalidFileName(fileName);
        }
    }
}
