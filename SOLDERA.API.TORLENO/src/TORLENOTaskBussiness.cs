/*
 * Builds and runs a TORLENO file-transfer task for an API session. A puzzle configuration is
 * deserialized into PuzzleTransformConfig and merged with connection data from the task source. A
 * root work folder is then resolved from it, and a TORLENOTransProvider is wired with callbacks
 * that query the database and load configuration text. Input extracts into per-session work
 * folders and writes queries.txt; Output writes back and then removes those folders. Each public
 * entry point runs ReadConfigWithConnection, then InitWithConfig, then FactorTORLENOFileTransTask,
 * before the task's own method.
 */
namespace SOLDERA.API.TORLENO
{
    using SOLDERA.Common.API;
    using SOLDERA.API.TORLENO.I18N;
    using SOLDERA.API.TORLENO.ColliderTransform;
    using SOLDERA.API.TORLENO.XSFxmlModification;
    using SOLDERA.API.TORLENO.XSFxml2TableCSV;
    using SOLDERA.API.TORLENO.XSFTransform;
    using SOLDERA.API.TORLENO.StatementUp;
    using SOLDERA.DAC.DAO;
    using System.Data.SqlClient;
    using System.Web;
    using System.Web.Helpers;
    using System.IO;
    using System.Data.OleDb;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using System.Xml;
    using System.Linq;
    using System.Collections.Generic;
    using System;
    using Newtonsoft.Json;
    using torsatra.Common.ServiceInterfaces;
    using torsatra.Common.Configuration;
    using torsatra.Common.Model;
    using torsatra.Common.DTO.Jober.DataSource;
    using SOLDERALog;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Data;
    using System.Threading;

    /// <summary>
    /// Each of TestConnection, Input and Output re-reads the configuration and reassigns the
    /// rootWorkFolder field, so that field reflects the most recent call on this instance.
    /// </summary>
    public class TORLENOTaskBussiness : IAPITaskBussiness
    {
        #region ConnectionType related

        /// <summary>
        /// Holds the enum default until the connection type is first read from NormConfig.
        /// </summary>
        private ConnectionType connectionType;

        private ConnectionType ConnectionType
        {
            // Loaded lazily: while the field equals default(ConnectionType) the configuration is
            // read again, so a configured value equal to the default is re-read on every access.
            get { return connectionType == default(ConnectionType) ? connectionType = NormConfig.Load().Instance.Normalize.NDBDBA_DBConnection.ConnectionType : connectionType; }
        }

        #endregion

        private IConfigurationService configurationService;
        /// <summary>
        /// Set in the constructor; wraps configurationService.GetResource and drops the first
        /// character of any text that does not start with '&lt;'.
        /// </summary>
        private Func<string, string> readXMLResource;
        /// <summary>
        /// Assigned from InitWithConfig by TestConnection, Input and Output; the three-argument
        /// GetOrCreateWorkFolder overload depends on it.
        /// </summary>
        private string rootWorkFolder;

        #region IAPITaskBussiness methods

        /// <summary>
        /// Maps a numeric level to a log severity: below 0 is Debug, 0 to 9 is Info except level 3
        /// which is dropped, 10 to 19 is Warn, and 20 or more is Error. For example, level 15 logs
        /// a warning and level 3 logs nothing. Messages that are exactly a newline or "." are
        /// ignored at every level.
        /// </summary>
        public static void APIWriteLog(string msg, Exception ex, int level)
        {
            if (msg == Environment.NewLine || msg == ".")
            {
                return;
            }
            if (level < 0)
            {
                SOLDERALogger.DEFAULT.Debug(msg, ex);
                return;
            }
            if (0 <= level && level < 10)
            {
                if (level == 3)
                {
                    return;
                }
                else
                {
                    SOLDERALogger.DEFAULT.Info(msg, ex);
                }
                return;
            }
            if (10 <= level && level < 20)
            {
                SOLDERALogger.DEFAULT.Warn(msg, ex);
                return;
            }
            SOLDERALogger.DEFAULT.Error(msg, ex);
        }

        /// <summary>
        /// Besides substituting the three macros through MacroMapHelper, it sets the static
        /// TORLENOXmlTetris.writeLog hook to APIWriteLog as a side effect. The LogWriteLine01 value
        /// is a call expression naming APIWriteLog, so the configuration text ends up routing its
        /// log lines back to this class.
        /// </summary>
        public string ReplaceConfigMacro(string configText)
        {
            TORLENOXmlTetris.writeLog = APIWriteLog;
            var dic = new Dictionary<string, string>{ { "ColliderAssembly01", "SOLDERALogger.dll,SOLDERA.Common.API.dll,SOLDERA.API.TORLENO.dll" }, { "ColliderNamespace01", "SOLDERA.API.TORLENO" }, { "LogWriteLine01", "SOLDERA.API.TORLENO.TORLENOTaskBussiness.APIWriteLog(msg, ex, level)" } };
            return MacroMapHelper.ReplaceConfigMacro(configText, dic);
        }

        /// <summary>
        /// Wires six callbacks into the provider: host id lookup by GUID, application rows by host
        /// id, release id rows, shared-folder resolution, puzzle config text and adapter config
        /// text. Every database callback first substitutes the task placeholders. It then runs
        /// under the shared TORLENOXmlAdapter.DBAccessLock, so those queries run one at a time, and
        /// retries through DAOHelper while still holding the lock.
        /// </summary>
        IFileTransTask FactorTORLENOFileTransTask(APITaskDTO apiTaskDTO)
        {
            var torlenoFileTransProvider = new TORLENOTransProvider(
                (hostIdCmdTemplate, guid) =>
                {
                    hostIdCmdTemplate = ReplaceWithEnviVar(hostIdCmdTemplate, apiTaskDTO);
                    string hostId;
                    lock (TORLENOXmlAdapter.DBAccessLock)
                    {
                        // A null scalar after the retries becomes "0"; any other value, including
                        // an empty one, is returned through ToString.
                        hostId = (DAOHelper.RetryAction(() =>
                        {
                            string cmd;
                            object hostIdObj;
                            using (var staticDbSession = new SqlSession())
                            {
                                staticDbSession.Open();
                                // The GUID becomes a single-quoted literal with inner quotes
                                // doubled, and null becomes ''; for example ab'c turns into
                                // 'ab''c'.
                                cmd = hostIdCmdTemplate.Replace("@GUID", "\'" + (guid ?? string.Empty).Replace("'", "''") + "\'");
                                hostIdObj = DataAccessObject.ExecuteScalar(staticDbSession, cmd);
                                // A missing host id is only logged as a warning here; the caller
                                // then receives the fallback applied below.
                                if (hostIdObj == null || string.IsNullOrEmpty(hostIdObj.ToString()))
                                {
                                    SOLDERALogger.DEFAULT.WarnFormat(Resource.HostIdNotFound, cmd);
                                }
                            }
                            return hostIdObj;
                        }) ?? "0").ToString();
                    }
                    return hostId;
                },
                (applicationCmdTemplate, hostId) =>
                {
                    applicationCmdTemplate = ReplaceWithEnviVar(applicationCmdTemplate, apiTaskDTO);
                    DataTable dataTable;
                    lock (TORLENOXmlAdapter.DBAccessLock)
                        dataTable = DAOHelper.RetryAction(() =>
                        {
                            using (var staticDbSession = new SqlSession())
                            {
                                staticDbSession.Open();
                                // The host id text is inserted without quoting, and only the first
                                // table of the result is returned.
                                return DataAccessObject.ExecuteQuery(staticDbSession, applicationCmdTemplate.Replace("@hostId", hostId)).Tables[0];
                            }
                        });
                    return dataTable;
                },
                releaseIdCmdTemplate =>
                {
                    releaseIdCmdTemplate = ReplaceWithEnviVar(releaseIdCmdTemplate, apiTaskDTO);
                    DataTable dataTable;
                    lock (TORLENOXmlAdapter.DBAccessLock)
                        dataTable = DAOHelper.RetryAction(() =>
                        {
                            using (var staticDbSession = new SqlSession())
                            {
                                staticDbSession.Open();
                                return DataAccessObject.ExecuteQuery(staticDbSession, releaseIdCmdTemplate).Tables[0];
                            }
                        });
                    return dataTable;
                },
                path =>
                {
                    // The three tuple items are passed unchanged to
                    // configurationService.TrySharedFolder.
                    return configurationService.TrySharedFolder(path.Item1, path.Item2, path.Item3);
                },
                () =>
                {
                    // Both config callbacks read the content again each time the provider invokes
                    // them, rather than once at construction.
                    var config = GetPuzzleTransConfigContent(apiTaskDTO);
                    return config;
                },
                () =>
                {
                    var xsf2xsfConfig = GetAdapterTransConfigContent(apiTaskDTO);
                    return xsf2xsfConfig;
                });
            var task = new TORLENOTaskActivator(torlenoFileTransProvider);
            return task;
        }

        /// <summary>
        /// The source is checked in this order: inline AdapterTransConfigContent, then the
        /// configured path, then the built-in resource for the connection type. The result is
        /// written into the static map keyed by connection type before being returned, so the map,
        /// shared by all instances, holds the last content loaded for that type. A connection type
        /// other than Oracle or Sqlserver makes the dictionary indexer throw KeyNotFoundException
        /// in the final branch.
        /// </summary>
        private string GetAdapterTransConfigContent(APITaskDTO apiTaskDTO)
        {
            var connectionType = ConnectionType;
            var xsfFileSource = ((XSFFileSource)apiTaskDTO.Source);
            if (!string.IsNullOrEmpty(xsfFileSource.AdapterTransConfigContent))
            {
                SOLDERALogger.DEFAULT.Info("Adapter config Content read from AdapterTransConfigContent");
                internalXSF2XSFAdapterTransformConfigMap[connectionType] = xsfFileSource.AdapterTransConfigContent;
            }
            else if (!string.IsNullOrEmpty(xsfFileSource.ConfigFileNameXSFAdp_Path))
            {
                SOLDERALogger.DEFAULT.Info("Adapter config Content read from " + xsfFileSource.ConfigFileNameXSFAdp_Path);
                // A value containing a backslash is used as a path as given; otherwise it is
                // resolved under TORSATRA_HOME\Conf, e.g. "a.config" becomes
                // %TORSATRA_HOME%\Conf\a.config. If no file exists there, the raw value is treated
                // as a resource key.
                var filePath = xsfFileSource.ConfigFileNameXSFAdp_Path.Contains("\\") ?
                    xsfFileSource.ConfigFileNameXSFAdp_Path :
                    Path.Combine(Environment.GetEnvironmentVariable("TORSATRA_HOME"), "Conf", xsfFileSource.ConfigFileNameXSFAdp_Path);
                if (File.Exists(filePath))
                    internalXSF2XSFAdapterTransformConfigMap[connectionType] = File.ReadAllText(filePath);
                else
                    internalXSF2XSFAdapterTransformConfigMap[connectionType] = readXMLResource(xsfFileSource.ConfigFileNameXSFAdp_Path);
            }
            else
            {
                SOLDERALogger.DEFAULT.Info("Adapter config Content read from " + internalXSF2XSFAdapterTransformConfigMap_PkgName[connectionType]);
                internalXSF2XSFAdapterTransformConfigMap[connectionType] = readXMLResource(internalXSF2XSFAdapterTransformConfigMap_PkgName[connectionType]);
            }
            return internalXSF2XSFAdapterTransformConfigMap[connectionType];
        }

        /// <summary>
        /// Uses the same precedence and path rules as the adapter config, falling back to the
        /// xsf.torleno.full.extractor.config resource. Unlike the adapter config, the result is not
        /// cached and is passed through ReplaceConfigMacro.
        /// </summary>
        private string GetPuzzleTransConfigContent(APITaskDTO apiTaskDTO)
        {
            var xsfFileSource = ((XSFFileSource)apiTaskDTO.Source);
            string ret;

            if (!string.IsNullOrEmpty(xsfFileSource.PuzzleTransConfigContent))
            {
                SOLDERALogger.DEFAULT.Info("Puzzle config Content read from PuzzleTransConfigContent");
                ret = xsfFileSource.PuzzleTransConfigContent;
            }
            else if (!string.IsNullOrEmpty(xsfFileSource.ConfigFileNameXSFPuz_Path))
            {
                SOLDERALogger.DEFAULT.Info("Puzzle config Content read from \"" + xsfFileSource.ConfigFileNameXSFPuz_Path + "\"");
                var filePath = xsfFileSource.ConfigFileNameXSFPuz_Path.Contains("\\") ?
                    xsfFileSource.ConfigFileNameXSFPuz_Path :
                    Path.Combine(Environment.GetEnvironmentVariable("TORSATRA_HOME"), "Conf", xsfFileSource.ConfigFileNameXSFPuz_Path);
                if (File.Exists(filePath))
                    ret = File.ReadAllText(filePath);
                else
                    ret = readXMLResource(xsfFileSource.ConfigFileNameXSFPuz_Path);
            }
            else
            {
                SOLDERALogger.DEFAULT.Info("Puzzle config Content read from xsf.torleno.full.extractor.config");
                ret = readXMLResource("xsf.torleno.full.extractor.config");
            }
            // Macro replacement also installs the writeLog hook, so reading the puzzle config
            // prepares the logger for the extractor.
            ret = this.ReplaceConfigMacro(ret);
            return ret;

        }

        /// <summary>
        /// Each value is accepted in four spellings: upper or lower case, with or without braces
        /// inside the dollar signs. For example, "id=$task_id$" with TaskId 42 becomes "id=42".
        /// Values are inserted verbatim, and a null PublishDBOName or CompanyName makes
        /// string.Replace delete the placeholder.
        /// </summary>
        private string ReplaceWithEnviVar(string text, APITaskDTO apiTaskDTO)
        {
            text = text.Replace("$INVENTORY_ID$", apiTaskDTO.InventoryId.ToString());
            text = text.Replace("${INVENTORY_ID}$", apiTaskDTO.InventoryId.ToString());
            text = text.Replace("$inventory_id$", apiTaskDTO.InventoryId.ToString());
            text = text.Replace("${inventory_id}$", apiTaskDTO.InventoryId.ToString());

            text = text.Replace("$TASK_ID$", apiTaskDTO.TaskId.ToString());
            text = text.Replace("${TASK_ID}$", apiTaskDTO.TaskId.ToString());
            text = text.Replace("$task_id$", apiTaskDTO.TaskId.ToString());
            text = text.Replace("${task_id}$", apiTaskDTO.TaskId.ToString());

            text = text.Replace("$PUB_DBO_NAME$", apiTaskDTO.PublishDBOName);
            text = text.Replace("${PUB_DBO_NAME}$", apiTaskDTO.PublishDBOName);
            text = text.Replace("$pub_dbo_name$", apiTaskDTO.PublishDBOName);
            text = text.Replace("${pub_dbo_name}$", apiTaskDTO.PublishDBOName);

            text = text.Replace("$COMPANY_NAME$", apiTaskDTO.CompanyName);
            text = text.Replace("${COMPANY_NAME}$", apiTaskDTO.CompanyName);
            text = text.Replace("$company_name$", apiTaskDTO.CompanyName);
            text = text.Replace("${company_name}$", apiTaskDTO.CompanyName);
            return text;
        }

        /// <summary>
        /// Names the folder "&lt;session&gt;_&lt;name&gt;" under the root; for example, session 7
        /// with TORLENO_workPathExtract gives root\7_TORLENO_workPathExtract. A missing folder is
        /// created. An existing one is returned untouched unless clean is set, in which case only
        /// its top-level files are deleted; subfolders stay, and delete errors are logged rather
        /// than thrown.
        /// </summary>
        public static string GetOrCreateWorkFolder(int apiSessionId, string rootWorkFolder, string name, bool clean)
        {
            var workFolder = Path.Combine(rootWorkFolder, string.Format("{0}_{1}", apiSessionId, name));
            if (Directory.Exists(workFolder))
            {
                if (clean)
                {
                    SOLDERALogger.DEFAULT.Debug(string.Format(Resource.TORLENOWorkFolderBeingCleaned, workFolder));
                    // ObjectAccessor.DropExtrusable is called with a predicate that accepts every
                    // item, before any file is deleted.
                    ObjectAccessor.DropExtrusable(null, extrusable => true);
                    try
                    {
                        foreach (var file in Directory.GetFiles(workFolder))
                            File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Error("delete file not full finished", ex);
                    }
                }
            }
            else
            {
                SOLDERALogger.DEFAULT.Debug(string.Format(Resource.TORLENOWorkFolderBeingCreated, workFolder));
                Directory.CreateDirectory(workFolder);
            }
            return workFolder;
        }

        /// <summary>
        /// Relies on the rootWorkFolder field, so it is only meaningful after InitWithConfig has
        /// set it.
        /// </summary>
        string GetOrCreateWorkFolder(int apiSessionId, string name, bool clean)
        {
            return GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, name, clean);
        }

        /// <summary>
        /// Resolves the configuration service from the Ninject container.
        /// </summary>
        public TORLENOTaskBussiness()
            : this(NinjectContext.Instance.Get<IConfigurationService>())
        {
        }

        public TORLENOTaskBussiness(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
            // An empty resource text makes text[0] throw IndexOutOfRangeException.
            this.readXMLResource = key => { var text = configurationService.GetResource(key); return text[0] == '<' ? text : text.Substring(1); };
        }

        /// <summary>
        /// Shared by every instance and guarded by the monitor object below.
        /// </summary>
        static int apiTaskIdCounter = 0;
        static object apiTaskIdCounterMoniter = new object();
        /// <summary>
        /// Returns ids from 1 up to int.MaxValue. When the counter already equals int.MaxValue it
        /// is reset to 0, so the next id is 1 and the increment never overflows.
        /// </summary>
        public static int FactorNextTaskId()
        {
            lock (apiTaskIdCounterMoniter)
            {
                if (apiTaskIdCounter > int.MaxValue - 1)
                    apiTaskIdCounter = 0;
                return ++apiTaskIdCounter;
            }
        }

        /// <summary>
        /// Copies Connection into InputFolder, replacing the value CombineConfigWithConnection
        /// derived, then initializes the CSV transform and checks the connection. The work root
        /// comes from the connection's HUB02 member: a rooted path is used directly, and a relative
        /// one is combined with the default, e.g. "work" under D:\w becomes D:\w\work. Any
        /// exception, such as a missing member or null, is swallowed and the default is used.
        /// </summary>
        public static string InitWithConfig(APITaskDTO apiTaskDTO, PuzzleTransformConfig config, string rootWorkFolderDefault)
        {
            string rootWorkFolder = null;
            config.InputFolder = config.Connection;
            XSF2CSVTransform.InitTransform();
            ConnectionHelper.CheckConnection(config.InputFolder, conn => { });
            try
            {
                dynamic connObj = ConnectionHelper.GetConnection(config.Connection, conn => { });
                var uri = (string)connObj.HUB02;
                if (Path.IsPathRooted(uri))
                {
                    rootWorkFolder = uri;
                }
                else
                {
                    rootWorkFolder = Path.Combine(rootWorkFolderDefault, uri);
                }
            }
            catch
            {
            }
            rootWorkFolder = string.IsNullOrEmpty(rootWorkFolder) ? rootWorkFolderDefault : rootWorkFolder;
            // Runs after the root is resolved and may attach this config to the task source for
            // later reuse.
            CombinePuzzleConfig(config, apiTaskDTO);
            return rootWorkFolder;
        }

        /// <summary>
        /// Only allocates a session id; no files or connections are touched.
        /// </summary>
        public int Start(APITaskDTO apiTaskDTO)
        {
            var apiSessionId = TORLENOTaskBussiness.FactorNextTaskId();
            return apiSessionId;
        }

        /// <summary>
        /// Serializes the report as indented JSON, then removes three type-name fragments from the
        /// resulting text.
        /// </summary>
        public static string RenderReport(object report)
        {
            return RenderReport(report, new Type[] { typeof(string[]), typeof(Dictionary<string, string[]>), typeof(Dictionary<string, Dictionary<string, string[]>>) })
                .Replace("KeyValuePairOfstringArrayOfstring", "")
                .Replace("System.Collections.Generic", "")
                .Replace("KeyValuePairOfstringanyType", "");
        }

        public static string RenderReport(object report, Type[] knownTypes)
        {
            // Reference loops are skipped instead of making serialization throw.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented, ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, report);
            var renderedReport = writer.ToString();
            return renderedReport;
        }

        /// <summary>
        /// Finds JSON properties whose names end in Password or Key, case-insensitively, and whose
        /// values are strings, allowing escaped characters. It replaces each value with "***" while
        /// $1 keeps the name and colon. For example, "ApiInPassword": "x\"y" becomes
        /// "ApiInPassword": "***". Null or numeric values are not matched.
        /// </summary>
        static string MaskSecrets(string renderedReport)
        {
            return Regex.Replace(renderedReport, @"(""[^""]*(?:Password|Key)""\s*:\s*)""(?:[^""\\]|\\.)*""", "$1\"***\"", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// At least one of the four puzzle config sources must be set; otherwise a message string
        /// is returned instead of a test result. The DTO is logged at Debug only after masking.
        /// </summary>
        public string TestConnection(APITaskDTO apiTaskDTO)
        {
            var xsfFileSource = ((XSFFileSource)apiTaskDTO.Source);
            if (string.IsNullOrEmpty(xsfFileSource.ConfigFileNameXSFPuz)
                && string.IsNullOrEmpty(xsfFileSource.ConfigFileNameXSFPuz_Path)
                && string.IsNullOrEmpty(xsfFileSource.PuzzleTransConfigContent)
                && xsfFileSource.PuzzleTransConfigObject == null)
            {
                return "please speify the config file";
            }
            SOLDERALogger.DEFAULT.Debug("apiTaskDTO:" + MaskSecrets(RenderReport(apiTaskDTO)));
            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);
            this.rootWorkFolder = InitWithConfig(apiTaskDTO, puzzleConfig, configurationService.GetDefaultWorkFolder());
            var task = FactorTORLENOFileTransTask(apiTaskDTO);
            return task.TestConnection(apiTaskDTO.Source);
        }

        /// <summary>
        /// Both work folders are cleaned or created before extraction. During fileTransTask.Input,
        /// an init callback registered under "apiTaskDTO_&lt;session&gt;" attaches the DTO to
        /// shared connections; the entry is removed once Input returns. queries.txt is generated
        /// into the extract folder, and that folder's path is returned.
        /// </summary>
        public static string Input(IFileTransTask fileTransTask, string rootWorkFolder, PuzzleTransformConfig puzzleConfig, Func<string, string> readXMLResource, int apiSessionId, APITaskDTO apiTaskDTO)
        {
            ObjectAccessor.DropExtrusable(null, extrusable => true);
            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "TORLENO_workPathSourceCopy", true);
            fileTransTask.WorkPathExtract = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "TORLENO_workPathExtract", true);
            SOLDERALogger.DEFAULT.Info(Resource.CSVsFromHPUDXSFsBeingExtracted);
            var keyForDbConnection = "apiTaskDTO_" + apiSessionId;
            ConnectionHelper.InitSharedConnectionMap[keyForDbConnection] = conn => ((dynamic)conn).apiTaskDTO = apiTaskDTO;
            fileTransTask.Input(apiTaskDTO.Source);
            ConnectionHelper.InitSharedConnectionMap.Remove(keyForDbConnection);
            SOLDERALogger.DEFAULT.Info(Resource.CSVsFromHPUDXSFsHaveExtracted);
            GenerateQueriesTxt(fileTransTask.WorkPathExtract, puzzleConfig, readXMLResource);
            return fileTransTask.WorkPathExtract;
        }

        /// <summary>
        /// When the connection JSON has a non-empty Uri, the connection becomes the source's
        /// InFolder and the config object is stored on the source. ReadConfigWithConnection then
        /// returns that object directly instead of parsing again. A missing Uri member is
        /// swallowed.
        /// </summary>
        public static void CombinePuzzleConfig(PuzzleTransformConfig puzzleConfig, APITaskDTO apiTaskDTO)
        {
            dynamic connObj = ConnectionHelper.GetConnection(puzzleConfig.Connection, conn => { });;
            string inFolderUrl = null;
            try
            {
                inFolderUrl = connObj.Uri;
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(inFolderUrl))
            {
                ((XSFFileSource)apiTaskDTO.Source).InFolder = puzzleConfig.Connection;
                ((XSFFileSource)apiTaskDTO.Source).PuzzleTransConfigObject = puzzleConfig;
            }
        }

        /// <summary>
        /// Tries three sources in turn: the resource named by the connection's HUB01 member, then a
        /// file at that path, then the TORLENO.Queries.Templ.config template, which is tailored to
        /// the mapping. Failures in the first two are swallowed. Only template content is edited;
        /// content from HUB01 is written out as read.
        /// </summary>
        public static void GenerateQueriesTxt(string workPathExtract, PuzzleTransformConfig config, Func<string, string> readXMLResource)
        {
            string content = null;
            dynamic connObj = ConnectionHelper.GetConnection(config.Connection, conn => { });;
            // content is still null here, so the HUB01 resource is tried first on every call.
            if (string.IsNullOrEmpty(content))
            {
                try
                {
                    content = readXMLResource((string)connObj.HUB01);
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(content))
            {
                try
                {
                    content = File.ReadAllText((string)connObj.HUB01);
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(content))
            {
                content = readXMLResource("TORLENO.Queries.Templ.config");
                // SingleOrDefault throws if the mapping holds more than one table with this name.
                var a_APU = config.Mapping.Tables.Where(t => t.Name == "Pass-through_A_APU").SingleOrDefault();
                if (a_APU != null)
                {
                    Func<FieldMapConfig, bool> funcForA_APU = null;
                    {
                        // An Extension that is missing, not JSON, or lacks isNormalize counts as
                        // false.
                        bool isNormalize; try { isNormalize = Json.Decode(a_APU.Extension).isNormalize; } catch { isNormalize = false; }
                        if (isNormalize)
                            content = content.Replace("<!--Fields_Pass-through_A_APU-->",
                                string.Join(Environment.NewLine, a_APU.Fields.Where(funcForA_APU ?? (funcForA_APU = f => { isNormalize = false; try { isNormalize = Json.Decode(f.Extension).isNormalize; } catch { } return isNormalize; })).Select(f =>
                                {
                                    var template = string.Format("<Field Name=\"{0}\" DataType=\"NVARCHAR(1024)\" Nullable=\"1\" DefaultValue=\"\" Comment=\"\" FileColumnName=\"{0}\"/>", f.Desire);
                                    try { template = Json.Decode(f.Extension).T4Template ?? template; }
                                    catch { }
                                    return template;
                                }).ToArray()));
                    }
                }
                // Splitting on '\r' and '\n' separately yields empty entries for CRLF, and the
                // filter drops them, so blank lines do not survive in the output.
                var lines = content.Split(new[] { '\r', '\n' });
                var builder = new StringBuilder();
                bool included = true;
                foreach (var line in lines.Where(ll => !string.IsNullOrEmpty(ll)).ToArray())
                {
                    // The table key is the Type attribute on the same line; "Pass-through_A" also
                    // appends its Postfix, e.g. Postfix="_APU" gives Pass-through_A_APU.
                    if (line.Contains("<Table "))
                    {
                        included = true;
                        var name = line.Substring(line.IndexOf(@"Type=""") + @"Type=""".Length);
                        name = name.Substring(0, name.IndexOf(@""""));
                        if (name == "Pass-through_A")
                        {
                            var postfix = line.Substring(line.IndexOf(@"Postfix=""") + @"Postfix=""".Length);
                            postfix = postfix.Substring(0, postfix.IndexOf(@""""));
                            name += postfix;
                        }

                        // A table absent from the mapping is commented out. A mapped table follows
                        // its isNormalize flag, but an unreadable flag leaves included true, so
                        // that table is kept.
                        var tableCfg = config.Mapping.Tables.Where(t => t.Name == name).FirstOrDefault();
                        if (tableCfg == null)
                        {
                            included = false;
                        }
                        else
                        {
                            try
                            {
                                included = Json.Decode(tableCfg.Extension).isNormalize;
                            }
                            catch
                            {
                            }
                        }
                        if (included)
                        {
                            builder.AppendLine(line);
                        }
                        else
                        {
                            // Disabling wraps the block in an XML comment. This relies on the
                            // opening and closing Table tags sitting on separate lines, with the
                            // closing tag reusing the flag set by the last opening tag.
                            builder.AppendLine(line.Replace("<Table ", @"<!--<Table "));
                        }
                    }
                    else if (line.Contains("</Table>"))
                    {
                        if (included)
                        {
                            builder.AppendLine(line);
                        }
                        else
                        {
                            builder.AppendLine(line.Replace("</Table>", "</Table>-->"));
                        }
                    }
                    else
                    {
                        builder.AppendLine(line);
                    }
                }
                content = builder.ToString();
                {
                    var builder2 = new StringBuilder();
                    // Adds a Table element for each mapped Pass-through_ table flagged
                    // isNormalize, using the text after the last underscore as Postfix, Name and
                    // LABEL; e.g. Pass-through_Video gives Video. APU is skipped because the
                    // template placeholder above already covers it.
                    foreach (var table in config.Mapping.Tables.Where(t => t.Name.StartsWith("Pass-through_")))
                    {
                        string n;
                        Func<FieldMapConfig, bool> funcForVideo = null;
                        n = table.Name.Substring(table.Name.LastIndexOf("_") + 1);
                        if (n == "APU") continue;
                        {
                            bool isNormalize; try { isNormalize = Json.Decode(table.Extension).isNormalize; } catch { isNormalize = false; }
                            if (isNormalize)
                            {
                                var entry = @"    <Table Type=""Pass-through_A"" Postfix=""_" + n + @""" Name=""" + n + @""" LABEL=""" + n + @""" Postfix4GenID=""_P"">";
                                // A T4Template in the table's Extension replaces only the opening
                                // tag line; the Fields block and closing tags are still generated
                                // here.
                                try { entry = Json.Decode(table.Extension).T4Template ?? entry; }
                                catch { }
                                builder2.AppendLine(entry);
                                builder2.AppendLine(@"      <Fields>");
                                builder2.AppendLine(string.Join(Environment.NewLine, (table.Fields.Where(funcForVideo ?? (funcForVideo = f => { isNormalize = false; try { isNormalize = Json.Decode(f.Extension).isNormalize; } catch { } return isNormalize; }))).Select(f =>
                                {
                                    var template = string.Format("<Field Name=\"{0}\" DataType=\"NVARCHAR(1024)\" Nullable=\"1\" DefaultValue=\"\" Comment=\"\" FileColumnName=\"{0}\"/>", f.Desire);
                                    try { template = Json.Decode(f.Extension).T4Template ?? template; }
                                    catch { }
                                    return template;
                                }).ToArray()));
                                builder2.AppendLine(@"      </Fields>");
                                builder2.AppendLine(@"    </Table>");
                            }
                        }
                    }
                    // The marker is kept in front of the inserted tables.
                    content = content.Replace("<!--Tables_Addition-->", "<!--Tables_Addition-->" + Environment.NewLine + builder2.ToString());
                }
            }
            // Overwrites any existing queries.txt in the extract folder.
            File.WriteAllText(Path.Combine(workPathExtract, "queries.txt"), content);
        }

        /// <summary>
        /// The source-copy folder is reused without cleaning, so files copied during Input stay
        /// available, while the overwrite folder starts empty. After writing, each of the three
        /// session folders has its top-level files deleted and is then removed. A folder that still
        /// has subfolders makes Directory.Delete throw, which is logged, and the remaining folders
        /// are still processed.
        /// </summary>
        public static void Output(IFileTransTask fileTransTask, string rootWorkFolder, int apiSessionId, APITaskDTO apiTaskDTO)
        {
            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "TORLENO_workPathSourceCopy", false);
            fileTransTask.WorkPathOverwrite = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "TORLENO_workPathOverwrite", true);
            SOLDERALogger.DEFAULT.Info(Resource.HPUDXSFsBeingWritten);
            fileTransTask.Output(apiTaskDTO.Source);
            SOLDERALogger.DEFAULT.Info(Resource.HPUDXSFsHaveWritten);
            new string[] { "TORLENO_workPathSourceCopy", "TORLENO_workPathExtract", "TORLENO_workPathOverwrite" }.All(name =>
            {
                // With clean set to false this only resolves the path, creating the folder if
                // absent so that it can then be deleted.
                var workFolder = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, name, false);
                SOLDERALogger.DEFAULT.Info(string.Format(Resource.TORLENOWorkFoldeBeingRemoved, workFolder));
                ObjectAccessor.DropExtrusable(null, extrusable => true);
                try
                {
                    Directory.GetFiles(workFolder).All(file => { File.Delete(file); return true; });
                    Directory.Delete(workFolder);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Error("delete file not all finished", ex);
                }
                return true;
            });

        }

        /// <summary>
        /// Fills InventoryId and TaskId from the job service when ProcessId is positive and the id
        /// is not yet set (zero or less). A failed inventory lookup is logged and rethrown, while a
        /// failed task id lookup propagates without a log entry. An empty PublishDBOName defaults
        /// to the configured publish database name.
        /// </summary>
        private void FixAPITaskDTO(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var joberService = NinjectContext.Instance.Get<IJoberService>();
            if (0 < apiTaskDTO.ProcessId && apiTaskDTO.InventoryId <= 0)
            {
                try
                {
                    apiTaskDTO.InventoryId = joberService.GetInventoryIdByProcessId(apiTaskDTO.ProcessId);
                }
                catch
                {
                    SOLDERALogger.DEFAULT.ErrorFormat("Get InventoryId By ProcessId failed with ProcessId:{0}.", apiTaskDTO.ProcessId);
                    throw;
                }
            }
            if (0 < apiTaskDTO.ProcessId && apiTaskDTO.TaskId <= 0)
            {
                apiTaskDTO.TaskId = joberService.GetTaskIdByProcessId(apiTaskDTO.ProcessId);
            }
            if (string.IsNullOrEmpty(apiTaskDTO.PublishDBOName))
            {
                apiTaskDTO.PublishDBOName = NormConfig.Load().Instance.Normalize.Publish_DB_Name;
            }
        }

        public string Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);
            this.rootWorkFolder = InitWithConfig(apiTaskDTO, puzzleConfig, configurationService.GetDefaultWorkFolder());
            return TORLENOTaskBussiness.Input(FactorTORLENOFileTransTask(apiTaskDTO), rootWorkFolder, puzzleConfig, this.readXMLResource, apiSessionId, apiTaskDTO);
        }

        /// <summary>
        /// The DTO is fixed before the task runs, so the placeholders substituted inside the
        /// database callbacks see the resolved InventoryId, TaskId and PublishDBOName.
        /// </summary>
        public void Output(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);
            this.rootWorkFolder = InitWithConfig(apiTaskDTO, puzzleConfig, configurationService.GetDefaultWorkFolder());
            FixAPITaskDTO(apiSessionId, apiTaskDTO);
            TORLENOTaskBussiness.Output(FactorTORLENOFileTransTask(apiTaskDTO), rootWorkFolder, apiSessionId, apiTaskDTO);
        }

        #endregion
        
        /// <summary>
        /// Static and shared by every instance; holds the most recently loaded adapter config per
        /// connection type, starting empty for both keys.
        /// </summary>
        static readonly IDictionary<ConnectionType, string> internalXSF2XSFAdapterTransformConfigMap = new Dictionary<ConnectionType, string>
        {
            { ConnectionType.Oracle, null},{ConnectionType.Sqlserver, null}
        };
        /// <summary>
        /// The built-in adapter config resource for each connection type; only Oracle and Sqlserver
        /// have entries.
        /// </summary>
        static readonly IDictionary<ConnectionType, string> internalXSF2XSFAdapterTransformConfigMap_PkgName = new Dictionary<ConnectionType, string>
        {
            { ConnectionType.Oracle, "xsf.torleno.full.publish(ORA).config"},{ConnectionType.Sqlserver, "xsf.torleno.full.publish(MSSQL).config"}
        };

        public static class DAOHelper
        {
            static readonly TimeSpan defaultRetryTimeSpan = TimeSpan.FromSeconds(15);

            public static void RetryAction(Action action, int maxRetryCount = 5)
            {
                RetryAction(() => { action(); return default(object); }, maxRetryCount);
            }

            /// <summary>
            /// Retries after each failure with a fixed 15-second wait, logging the exception and
            /// any inner exception, and rethrows the last failure once maxRetryCount retries are
            /// used up. With the default of 5 that is up to six attempts and 75 seconds of waiting;
            /// 0 allows a single attempt. Callers holding DBAccessLock keep it during these waits.
            /// </summary>
            public static T RetryAction<T>(Func<T> action, int maxRetryCount = 5)
            {
                int retryCnt = 0;
                TimeSpan timeSpan = defaultRetryTimeSpan;
                while (true)
                {
                    retryCnt++;
                    try
                    {
                        return action();
                    }
                    catch (Exception ex)
                    {
                        if (retryCnt <= maxRetryCount)
                        {
                            SOLDERALogger.DEFAULT.WarnFormat("Operation Fail for {0} time(s), try again after {1}. The Exception is:\r\n{2}\r\n{3}\r\n{4}\r\nInner Exception is\r\n{5}\r\n{6}\r\n{7}", retryCnt, timeSpan,
                                ex.GetType(), ex.Message, ex.StackTrace,
                                ex.InnerException == null ? "" : ex.InnerException.GetType().ToString(),
                                ex.InnerException == null ? "" : ex.InnerException.Message,
                                ex.InnerException == null ? "" : ex.InnerException.StackTrace);
                            Thread.Sleep(timeSpan);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes the XML, then merges in connection data from taskSource, or from the DTO's
        /// Source when taskSource is null.
        /// </summary>
        public static PuzzleTransformConfig ReadConfigWithConnection(XmlReader reader, APITaskDTO apiTaskDTO, object taskSource)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PuzzleTransformConfig));
            var config = (PuzzleTransformConfig)serializer.Deserialize(reader);
            CombineConfigWithConnection(config, taskSource ?? apiTaskDTO.Source);
            return config;
        }

        /// <summary>
        /// Restores "&lt;!" and "]&gt;" from their escaped spellings before the connection JSON is
        /// parsed. The task source is round-tripped through JSON so its properties can be read
        /// dynamically by name. The connection is re-encoded at the end even when nothing was
        /// merged.
        /// </summary>
        public static void CombineConfigWithConnection(PuzzleTransformConfig config, object taskSource)
        {
            config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
            var connObj = Json.Decode(config.Connection);
            var taskSourceObj = Json.Decode(Json.Encode(taskSource));
            string newInputUri = null;
            try
            {
                newInputUri = taskSourceObj.ApiInUri;
            }
            catch
            {
            }
            // With an API input URI, a local IO form of it becomes the Uri. Otherwise the remote
            // URI is used and the user name, password and key are copied, each attempt
            // independent, so a failed copy leaves that member unchanged. Either way InputFolder
            // is rebuilt from the updated connection.
            if(!string.IsNullOrEmpty(newInputUri))
            {
                string filePath = ConnectionHelper.AsLocalIOUri(newInputUri);
                if (string.IsNullOrEmpty(filePath)) 
                {
                    connObj.Uri = newInputUri;
                    try
                    {
                        connObj.UserName = taskSourceObj.ApiInUserName;
                    }
                    catch
                    {
                    }
                    try
                    {
                        connObj.Password = taskSourceObj.ApiInPassword;
                    }
                    catch
                    {
                    }
                    try
                    {
                        connObj.APIKey = taskSourceObj.APIInKey;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    connObj.Uri = filePath;
                }
                config.InputFolder = ConnectionHelper.GetConnectionString(connObj);
            }
            config.Connection = Json.Encode(connObj);
        }

        /// <summary>
        /// A config object already attached to the source by CombinePuzzleConfig is returned
        /// without reparsing; otherwise the puzzle config text is loaded and parsed against the
        /// DTO's own source.
        /// </summary>
        public PuzzleTransformConfig ReadConfigWithConnection(APITaskDTO apiTaskDTO)
        {
            var xsfFileSource = ((XSFFileSource)apiTaskDTO.Source);
            if (xsfFileSource.PuzzleTransConfigObject != null)
                return (PuzzleTransformConfig)xsfFileSource.PuzzleTransConfigObject;
            using (XmlReader reader = XmlReader.Create(new StringReader(GetPuzzleTransConfigContent(apiTaskDTO))))
            {
                return ReadConfigWithConnection(reader, apiTaskDTO, null);
            }
        }

    }
}
