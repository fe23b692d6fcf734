/*
 * Runs a normalization stream task through config loading, input extraction and output writing.
 * Puzzle and adapter config text each come from inline content, a file path or a bundled resource.
 * Per-task connection details (URI, credentials, proxy) are merged into the config's JSON
 * connection, and a root work folder is chosen. A NormTaskActivator is then built from callbacks
 * that supply this text on demand. Input cleans session-specific work folders, runs the file
 * task's input step while the task DTO is injected into new connections, and writes queries.txt
 * from a template filtered by isNormalize flags. Output writes the result and then deletes all
 * three work folders.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Helpers;
using System.Xml;

using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Model;

using SOLDERA.Common.API.APIStack;
using SOLDERA.Common.API.I18N;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using SOLDERALog;

using Newtonsoft.Json;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{

    /// <summary>
    /// Every public entry point (TestConnection, Input, Output) rebuilds the puzzle config and sets
    /// the rootWorkFolder field before the internal steps read it; bussinessService must be set,
    /// through the constructor or Init, before any resource is read.
    /// </summary>
    public class NormTaskBussiness : IAPITaskBussiness
    {
#region stream
        /// <summary>
        /// Writes queries.txt into workPathExtract, taking the text from the first source that
        /// yields something: the resource named by the connection's HUB01, then HUB01 as a file
        /// path, then the built-in template rewritten from the mapping's isNormalize flags.
        /// </summary>
        public static void GenerateQueriesTxt(string workPathExtract, PuzzleTransformConfig config, Func<string, string> readXMLResource)
        {
            string queries_txt = null;

            // The connection JSON is parsed into a dynamic object, and the empty lambda is a no-op
            // initializer.
            dynamic connection = ConnectionHelper.GetConnection(config.Connection, conn => { });

            if (string.IsNullOrEmpty(queries_txt))
            {
                try
                {
                    // A missing HUB01 member or a failed lookup throws; the error is logged at
                    // debug level and queries_txt stays empty, so the next source is tried.
                    queries_txt = readXMLResource((string)connection.HUB01);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Debug("readXMLResource error.", ex);
                }
            }

            if (string.IsNullOrEmpty(queries_txt))
            {
                try
                {
                    queries_txt = File.ReadAllText((string)connection.HUB01);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Debug("readXMLResource error.", ex);
                }
            }

            // Only the built-in template is rewritten; text read through HUB01 is written out
            // unchanged.
            if (string.IsNullOrEmpty(queries_txt))
            {
                queries_txt = readXMLResource("TORLENO.Queries.Templ.config");

                // SingleOrDefault throws if the mapping holds more than one table with this name.
                var tableMapConfig = config.Mapping.Tables.Where(t => t.Name == "Pass-through_A_APU").SingleOrDefault();
                if (tableMapConfig != null)
                {
                    var isNormalize = false;
                    try
                    {
                        // A decode or conversion failure is logged and leaves the flag false, so
                        // the APU fields are not injected.
                        isNormalize = Json.Decode(tableMapConfig.Extension).isNormalize;
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                    }
                    // The placeholder becomes one line per normalized field, joined by newlines;
                    // with no normalized field, the placeholder is replaced by an empty string.
                    if (isNormalize == true)
                    {
                        queries_txt = queries_txt
                            .Replace(@"<!--Fields_Pass-through_A_APU-->",
                                string.Join(Environment.NewLine,
                                    tableMapConfig.Fields.Where(f =>
                                    {
                                        var isNormalizedCollider = false;
                                        try
                                        {
                                            isNormalizedCollider = Json.Decode(f.Extension).isNormalize;
                                        }
                                        catch (Exception ex)
                                        {
                                            SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                                        }
                                        return isNormalizedCollider == true;
                                    }).Select(f =>
                                    {
                                        // For Desire "Amount" the default is a nullable
                                        // NVARCHAR(1024) field named Amount that reads file column
                                        // Amount; a T4Template in the field's extension replaces
                                        // the whole line.
                                        var fieldTemplate = $"<Field Name=\"{f.Desire}\" DataType=\"NVARCHAR(1024)\" Nullable=\"1\" DefaultValue=\"\" Comment=\"\" FileColumnName=\"{f.Desire}\"/>";
                                        try
                                        {
                                            // A decoded extension without T4Template keeps the
                                            // default line.
                                            fieldTemplate = Json.Decode(f.Extension).T4Template ?? fieldTemplate;
                                        }
                                        catch (Exception ex)
                                        {
                                            SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                                        }
                                        return fieldTemplate;
                                    }).ToArray()
                                )
                            );

                    }

                }
                // The second pass comments out each template table whose mapping is missing or not
                // normalized by wrapping its opening and closing tag lines in XML comment markers.
                var temp = new StringBuilder();
                var isTableValid = true;
                // Splitting on both CR and LF and dropping empty strings removes blank lines, and
                // AppendLine rewrites every kept line with Environment.NewLine.
                foreach (var line in
                        queries_txt
                        .Split(new char[] { '\r', '\n' })
                        .Where(ll => !string.IsNullOrEmpty(ll))
                        .ToArray())
                {
                    if (line.Contains("<Table "))
                    {
                        // The choice made on an opening tag line carries over to the next line
                        // containing </Table>, so a table's closing tag is kept or commented to
                        // match its opening tag.
                        isTableValid = true;
                        // The mapping name is the Type attribute; for Pass-through_A the Postfix
                        // is appended, so Type="Pass-through_A" Postfix="_APU" looks up
                        // "Pass-through_A_APU".
                        var tName = line.Substring(line.IndexOf("Type=\"") + "Type=\"".Length);
                        tName = tName.Substring(0, tName.IndexOf("\""));

                        if (tName == "Pass-through_A")
                        {
                            var tNamePostfix = line.Substring(line.IndexOf("Postfix=\"") + "Postfix=\"".Length);
                            tNamePostfix = tNamePostfix.Substring(0, tNamePostfix.IndexOf("\""));
                            tName += tNamePostfix;
                        }

                        var tableMapConfig2 = config.Mapping.Tables.Where(t => t.Name == tName).FirstOrDefault();
                        if (tableMapConfig2 == null)
                        {
                            // A table with no mapping entry is disabled.
                            isTableValid = false;
                        }
                        else
                        {
                            try
                            {
                                // If the extension cannot be decoded, isTableValid keeps the true
                                // set above and the table stays enabled.
                                isTableValid = Json.Decode(tableMapConfig2.Extension).isNormalize;
                            }
                            catch (Exception ex)
                            {
                                SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                            }
                        }

                        if (isTableValid == true)
                        {
                            temp.AppendLine(line);
                        }
                        else
                        {
                            // For example, `<Table Type="X">` becomes `<!--<Table Type="X">`, so
                            // every line up to the matching closing tag falls inside the comment.
                            temp.AppendLine(line.Replace("<Table ", "<!--<Table "));
                        }
                    }
                    else if (line.Contains("</Table>"))
                    {
                        if (isTableValid == true)
                        {
                            temp.AppendLine(line);
                        }
                        else
                        {
                            temp.AppendLine(line.Replace("</Table>", "</Table>-->"));
                        }
                    }
                    else
                    {
                        // Lines between the tags pass through unchanged; inside a disabled table
                        // they end up commented out by the surrounding markers.
                        temp.AppendLine(line);
                    }
                }
                queries_txt = temp.ToString();

                // The third pass appends a generated table block for each pass-through mapping
                // other than APU that is normalized.
                temp = new StringBuilder();
                foreach (var passThroughTableConfig in config.Mapping.Tables.Where(t => t.Name.StartsWith("Pass-through_")))
                {
                    // The suffix after the last underscore names the table, so
                    // "Pass-through_A_XYZ" gives "XYZ"; APU is skipped because the template
                    // already holds its table.
                    var name = passThroughTableConfig.Name.Substring(passThroughTableConfig.Name.LastIndexOf("_") + 1);
                    if (name == "APU")
                    {
                        continue;
                    }
                    var isNormalize = false;
                    try
                    {
                        isNormalize = Json.Decode(passThroughTableConfig.Extension).isNormalize;
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                    }
                    if (isNormalize == true)
                    {
                        // For name XYZ the default tag carries Postfix="_XYZ", which the second
                        // pass's naming rule would map back to "Pass-through_A_XYZ"; a T4Template
                        // replaces only this opening line, while the Fields wrapper and closing
                        // tag are always added.
                        var table = $"    <Table Type=\"Pass-through_A\" Postfix=\"_{name}\" Name=\"{name}\" LABEL=\"{name}\" Postfix4GenID=\"_P\">";
                        try
                        {
                            table = Json.Decode(passThroughTableConfig.Extension).T4Template ?? table;
                        }
                        catch
                        { }
                        temp.AppendLine(table);
                        temp.AppendLine("      <Fields>");
                        temp.AppendLine(string.Join(Environment.NewLine,
                                passThroughTableConfig.Fields.Where(f =>
                                {
                                    var isNormalizedCollider = false;
                                    try
                                    {
                                        isNormalizedCollider = Json.Decode(f.Extension).isNormalize;
                                    }
                                    catch (Exception ex)
                                    {
                                        SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                                    }
                                    return isNormalizedCollider == true;
                                }).Select(f =>
                                {
                                    var fieldTemplate = $"<Field Name=\"{f.Desire}\" DataType=\"NVARCHAR(1024)\" Nullable=\"1\" DefaultValue=\"\" Comment=\"\" FileColumnName=\"{f.Desire}\"/>";
                                    try
                                    {
                                        fieldTemplate = Json.Decode(f.Extension).T4Template ?? fieldTemplate;
                                    }
                                    catch (Exception ex)
                                    {
                                        SOLDERALogger.DEFAULT.Debug("read extension error.", ex);
                                    }
                                    return fieldTemplate;
                                }).ToArray()
                            ));
                        temp.AppendLine("      </Fields>");
                        temp.AppendLine("    </Table>");
                    }

                }
                // The generated blocks go right after each occurrence of the marker, which stays
                // in place; a template without the marker gets no extra tables.
                queries_txt = queries_txt.Replace("<!--Tables_Addition-->", "<!--Tables_Addition-->" + Environment.NewLine + temp.ToString());

            }







            // queries.txt is overwritten if it already exists.
            File.WriteAllText(Path.Combine(workPathExtract, "queries.txt"),
                queries_txt
            );
        }


        /// <summary>
        /// When the merged connection has a non-empty Uri, the connection text and the config
        /// object are stored on the source, so later calls to ReadConfigWithConnection(apiTaskDTO)
        /// reuse this object instead of parsing the config again.
        /// </summary>
        private static void CombineConfigWithInstance(PuzzleTransformConfig puzzleConfig, APITaskDTO apiTaskDTO)
        {
            dynamic connectionJSON = ConnectionHelper.GetConnection(puzzleConfig.Connection, conn => { });
            string uri = null;
            try
            {
                uri = connectionJSON.Uri;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Debug("read connection error.", ex);
            }

            if (!string.IsNullOrEmpty(uri))
            {
                ((APISourceStreamBase)apiTaskDTO.Source).InFolder = puzzleConfig.Connection;
                ((APISourceStreamBase)apiTaskDTO.Source).PuzzleTransConfigObject = puzzleConfig;
            }
        }
#endregion

        /// <summary>
        /// Maps each supported connection type to its adapter config resource name; both are null
        /// here. The constructor calls this, so a subclass override runs before that subclass's own
        /// constructor body.
        /// </summary>
        protected virtual IDictionary<ConnectionType, string> GetAdapterTransformConfigMap_PkgName()
        {
            return new Dictionary<ConnectionType, string>()
            {
                { ConnectionType.DissABCD, null },
                { ConnectionType.DisS_CSV, null },
            };
        }

        /// <summary>
        /// This is the resource name GetPuzzleTransConfigContent falls back to when the source has
        /// neither inline content nor a path.
        /// </summary>
        protected virtual string GetPuzzleTransformConfig_PkgName()
        {
            return null;
        }



        /// <summary>
        /// ConnectionType.NULL means not yet loaded; the value read from NormConfig is cached, but
        /// if the loaded value is NULL itself, the config is loaded again on each access.
        /// </summary>
        private ConnectionType connectionType;
        private ConnectionType ConnectionType
        {
            get
            {
                if (connectionType == ConnectionType.NULL)
                {
                    connectionType = NormConfig.Load().Instance.Normalize.NDBDBA_DBConnection.ConnectionType;
                }
                return connectionType;
            }
        }


        /// <summary>
        /// Fills three macros in the puzzle config text: the assembly list
        /// "SOLDERALogger.dll,SOLDERACommonAPI.dll", the namespace, and the call expression used
        /// for log writes, which resolves to
        /// SOLDERA.Common.API.StreamAdapter.APITransform.LogHelper.APIWriteLog(msg, ex, level).
        /// </summary>
        private string ReplaceConfigMacro(string configText)
        {
            return MacroMapHelper.ReplaceConfigMacro(configText, new Dictionary<string, string> {
					    { "ColliderAssembly01", $"{nameof(SOLDERALogger)}.dll,SOLDERACommonAPI.dll" },
                        { "ColliderNamespace01", "SOLDERA.Common.API.StreamAdapter" },
                        { "LogWriteLine01", $"SOLDERA.Common.API.StreamAdapter.{nameof(APITransform)}.{nameof(LogHelper)}.{nameof(LogHelper.APIWriteLog)}(msg, ex, level)" }
					}
            );
        }

        /// <summary>
        /// Holds the adapter config text last read for each connection type; each call to
        /// GetAdapterTransConfigContent overwrites the entry for the current type.
        /// </summary>
        IDictionary<ConnectionType, string> internalAdapterTransformConfigMap_content = new Dictionary<ConnectionType, string>()
        {
            { ConnectionType.DissABCD, null },
            { ConnectionType.DisS_CSV, null },
        };
        IDictionary<ConnectionType, string> internalAdapterTransformConfigMap_PkgName = new Dictionary<ConnectionType, string>()
        {
            { ConnectionType.DissABCD, null },
            { ConnectionType.DisS_CSV, null },
        };

        /// <summary>
        /// The config contents are passed as callbacks rather than values, so the text is read only
        /// when the provider invokes them; the shared-folder function unpacks the tuple into
        /// TrySharedFolder's three arguments.
        /// </summary>
        protected virtual IFileTransTask FactorFileTransformTask(APITaskDTO apiTaskDTO)
        {
            return new NormTaskActivator(
                new NormTransProvider(path => bussinessService.TrySharedFolder(path.Item1, path.Item2, path.Item3),
										() => GetPuzzleTransConfigContent(apiTaskDTO),
										() => GetAdapterTransConfigContent(apiTaskDTO)));

        }

        /// <summary>
        /// Source order: inline AdapterTransConfigContent, then ConfigFilePathStreamAdapter, then
        /// the default resource for the current ConnectionType. Unlike the puzzle config, this text
        /// gets no macro replacement.
        /// </summary>
        protected string GetAdapterTransConfigContent(APITaskDTO apiTaskDTO)
        {
            var type = ConnectionType;
            var source = ((APISourceStreamBase)apiTaskDTO.Source);
            if (!string.IsNullOrEmpty(source.AdapterTransConfigContent))
            {
                SOLDERALogger.DEFAULT.Info("Adapter config Content read from content APISourceStreamBase.AdapterTransConfigContent");
                internalAdapterTransformConfigMap_content[type] = source.AdapterTransConfigContent;
            }
            else if (!string.IsNullOrEmpty(source.ConfigFilePathStreamAdapter))
            {
                SOLDERALogger.DEFAULT.Info($"Adapter config Content read from path \"{source.ConfigFilePathStreamAdapter}\"");

                // A name without a backslash is resolved under %TORSATRA_HOME%\\Conf; if no such file
                // exists it is looked up as a resource instead.
                var fileFullName = source.ConfigFilePathStreamAdapter.Contains("\\") ? source.ConfigFilePathStreamAdapter : Path.Combine(Environment.GetEnvironmentVariable("TORSATRA_HOME"), "Conf", source.ConfigFilePathStreamAdapter);
                if (File.Exists(fileFullName))
                {
                    internalAdapterTransformConfigMap_content[type] = File.ReadAllText(fileFullName);
                }
                else
                {
                    // The resource lookup uses the name as given, not the combined path.
                    internalAdapterTransformConfigMap_content[type] = readXMLResource(source.ConfigFilePathStreamAdapter);
                }
            }
            else
            {
                // The indexer throws KeyNotFoundException for a connection type missing from the
                // package-name map.
                SOLDERALogger.DEFAULT.Info($"Adapter config Content read from default {internalAdapterTransformConfigMap_PkgName[type]}");
                internalAdapterTransformConfigMap_content[type] = readXMLResource(internalAdapterTransformConfigMap_PkgName[type]);
            }

            return internalAdapterTransformConfigMap_content[type];
        }

        /// <summary>
        /// Uses the same source order as the adapter config, then applies ReplaceConfigMacro
        /// whichever source supplied the text.
        /// </summary>
        protected string GetPuzzleTransConfigContent(APITaskDTO apiTaskDTO)
        {
            var source = ((APISourceStreamBase)apiTaskDTO.Source);
            string content;
            if (!string.IsNullOrEmpty(source.PuzzleTransConfigContent))
            {
                SOLDERALogger.DEFAULT.Info($"Puzzle config Content read from content APISourceStreamBase.PuzzleTransConfigContent");
                content = source.PuzzleTransConfigContent;
            }
            else if (!string.IsNullOrEmpty(source.ConfigFilePathStreamPuzzle))
            {
                SOLDERALogger.DEFAULT.Info($"Puzzle config Content read from path \"{source.ConfigFilePathStreamPuzzle}\"");
                // As for the adapter config, a name without a backslash is looked for under
                // %TORSATRA_HOME%\Conf, and the resource lookup is used when no such file exists.
                var fileFullName = source.ConfigFilePathStreamPuzzle.Contains("\\") ? source.ConfigFilePathStreamPuzzle : Path.Combine(Environment.GetEnvironmentVariable("TORSATRA_HOME"), "Conf", source.ConfigFilePathStreamPuzzle);
                if (File.Exists(fileFullName))
                {
                    content = File.ReadAllText(fileFullName);
                }
                else
                {
                    content = readXMLResource(source.ConfigFilePathStreamPuzzle);
                }
            }
            else
            {
                SOLDERALogger.DEFAULT.Info($"Puzzle config Content read from default {GetPuzzleTransformConfig_PkgName()}");
                content = readXMLResource(GetPuzzleTransformConfig_PkgName());
            }
            var configContent = content;

            configContent = ReplaceConfigMacro(configContent);

            return configContent;
        }



        /// <summary>
        /// The folder is rootWorkFolder\{apiSessionId}_{name}; session 42 with name
        /// "NormTaskBussiness_workPathExtract" gives "42_NormTaskBussiness_workPathExtract". The
        /// clean flag applies only to an existing folder: all extrusables are dropped, then
        /// top-level files are deleted and subfolders are left alone. Delete errors are logged and
        /// the path is still returned.
        /// </summary>
        private static string GetOrCreateWorkFolder(int apiSessionId, string rootWorkFolder, string name, bool clean)
        {
            string path = Path.Combine(rootWorkFolder, $"{apiSessionId}_{name}");
            if (System.IO.Directory.Exists(path))
            {
                if (clean)
                {
                    SOLDERALogger.DEFAULT.Debug(string.Format(Resource.StreamWorkFolderBeingCleaned, "cleaned", path));
                    ObjectAccessor.DropExtrusable(null, extrusable => true);
                    try
                    {
                        foreach (var file in Directory.GetFiles(path))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Error("delete file not full finished", ex);
                    }
                }
            }
            else
            {
                SOLDERALogger.DEFAULT.Debug(string.Format(Resource.StreamWorkFolderBeingCreated, "created", path));
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Reads the rootWorkFolder field, so a public entry point must have set it first.
        /// </summary>
        private string GetOrCreateWorkFolder(int apiSessionId, string name, bool clean)
        {
            return GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, name, clean);
        }


        /// <summary>
        /// Assigned in the constructor; it reads the bussinessService field on each call, so the
        /// service set by Init is the one used.
        /// </summary>
        Func<string, string> readXMLResource;




        protected IBussinessService bussinessService;

        /// <summary>
        /// this() runs first, so the maps and readXMLResource exist before Init stores the service.
        /// </summary>
        public NormTaskBussiness(IBussinessService bussinessService) : this()
        {
            Init(bussinessService);
        }



        /// <summary>
        /// With this constructor alone, bussinessService stays null until Init is called, and any
        /// resource read before then fails.
        /// </summary>
        public NormTaskBussiness()
        {
            internalAdapterTransformConfigMap_PkgName = GetAdapterTransformConfigMap_PkgName();
            readXMLResource = key =>
            {
                var xmlstr = bussinessService.GetResource(key);
                // Text that does not start with '<' loses its first character, so "x<a/>" becomes
                // "<a/>".
                if (xmlstr[0] != '<')
                {
                    return xmlstr.Substring(1);
                }
                return xmlstr;
            };
        }

        public void Init(IBussinessService bussinessService)
        {
            this.bussinessService = bussinessService;
        }

        /// <summary>
        /// A stream source node of a stack configuration becomes an APISourceStreamBase.
        /// </summary>
        public DataSourceAPI CreateDataSourceAPI(DataSourceConfig dataSourceConfig)
        {
            return DataSourceConfig.CreateDataSourceAPI<APISourceStreamBase>(dataSourceConfig);
        }



        /// <summary>
        /// Only allocates the next id from MessageQueue; the DTO is not consulted.
        /// </summary>
        public int Start(APITaskDTO apiTaskDTO)
        {
            var taskId = MessageQueue.FactorNextTaskId();

            //find an available task Id
            return taskId;

        }

        private string rootWorkFolder;

        /// <summary>
        /// Serializes the report, then deletes the listed type-name fragments from the JSON text.
        /// </summary>
        static string RenderReport(object report)
        {
            return RenderReport(report, new Type[] { typeof(string[]), typeof(Dictionary<string, string[]>), typeof(Dictionary<string, Dictionary<string, string[]>>) })
                    .Replace("KeyValuePairOfstringArrayOfstring", "")
                    .Replace("System.Collections.Generic", "")
                    .Replace("KeyValuePairOfstringanyType", "");
        }

        /// <summary>
        /// ReferenceLoopHandling.Ignore skips properties that would loop back to an object already
        /// being written, so cyclic graphs serialize instead of throwing.
        /// </summary>
        static string RenderReport(object report, Type[] knownTypes)
        {
            var jss = JsonSerializer.Create(new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
            var sb = new StringWriter();
            jss.Serialize(sb, report);
            return sb.ToString();
        }

        /// <summary>
        /// Replaces the string value of every JSON property whose name contains Password or Key, in
        /// any case, with "***". Escaped quotes inside the value are matched, so "ApiInPassword":
        /// "a\"b" becomes "ApiInPassword": "***". Non-string values are left alone, and null input
        /// gives "".
        /// </summary>
        static string MaskSecrets(string json)
        {
            return Regex.Replace(json ?? "", "(\"[^\"]*(Password|Key)[^\"]*\"\\s*:\\s*)\"(?:[^\"\\\\]|\\\\.)*\"", "$1\"***\"", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns a message instead of testing when none of the four config sources is given;
        /// otherwise it builds the config and work folder as Input does and delegates the test to
        /// the file task.
        /// </summary>
        public string TestConnection(APITaskDTO apiTaskDTO)
        {
            var source = ((APISourceStreamBase)apiTaskDTO.Source);
            if (string.IsNullOrEmpty(source.ConfigFileNameStreamPuzzle) &&
                string.IsNullOrEmpty(source.ConfigFilePathStreamPuzzle) &&
                string.IsNullOrEmpty(source.PuzzleTransConfigContent) &&
                source.PuzzleTransConfigObject == null)
                return "please specify the config file or content";


            SOLDERALogger.DEFAULT.Debug("apiTaskDTO:" + MaskSecrets(RenderReport(apiTaskDTO)));

            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);

            // This sets the shared rootWorkFolder field that the later steps read.
            rootWorkFolder = InitConfigWithConnection(apiTaskDTO, puzzleConfig, bussinessService.GetDefaultWorkFolder());

            var fileTransTask = FactorFileTransformTask(apiTaskDTO);

            return fileTransTask.TestConnection(bussinessService, apiTaskDTO.Source);

        }



        /// <summary>
        /// The runtime type name is used, so a subclass's work folders do not share names with this
        /// class's.
        /// </summary>
        string GetDirNameRoot()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Clears the source-copy and extract folders, runs the file task's input with the DTO
        /// injected into new connections, and then generates queries.txt in the extract folder,
        /// whose path it returns.
        /// </summary>
        string InputInternal(IFileTransTask fileTransTask, string rootWorkFolder, PuzzleTransformConfig puzzleConfig, Func<string, string> readXMLResource, int apiSessionId, APITaskDTO apiTaskDTO)
        {
            //clean stream db's extrusable
            ObjectAccessor.DropExtrusable(null, extrusable => true);

            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, $"{GetDirNameRoot()}_workPathSourceCopy", true);
            fileTransTask.WorkPathExtract = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, $"{GetDirNameRoot()}_workPathExtract", true);


            SOLDERALogger.DEFAULT.Info(Resource.CSVsFromStreamBeingExtracted);

            var key = $"apiTaskDTO_{apiSessionId}";
            // While Input runs, connections initialized through the shared map for this session's
            // key get apiTaskDTO assigned; the key holds the session id, so concurrent sessions
            // use separate entries.
            ConnectionHelper.InitSharedConnectionMap[key] = conn => {
                ((dynamic)conn).apiTaskDTO = apiTaskDTO;
            };
            fileTransTask.Input(apiTaskDTO.Source);
            ConnectionHelper.InitSharedConnectionMap.Remove(key);



            SOLDERALogger.DEFAULT.Info(Resource.CSVsFromStreamHaveExtracted);




            //convert column equivalence into queries.txt
            GenerateQueriesTxt(fileTransTask.WorkPathExtract, puzzleConfig, readXMLResource);

            return fileTransTask.WorkPathExtract;
        }

        /// <summary>
        /// The source-copy folder is reused without cleaning so the input copy stays available,
        /// while the overwrite folder is cleared before writing.
        /// </summary>
        void OutputInternal(IFileTransTask fileTransTask, string rootWorkFolder, int apiSessionId, APITaskDTO apiTaskDTO)
        {
            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, $"{GetDirNameRoot()}_workPathSourceCopy", false);
            fileTransTask.WorkPathOverwrite = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, $"{GetDirNameRoot()}_workPathOverwrite", true);



            //write the output
            SOLDERALogger.DEFAULT.Info(Resource.StreamOutputBeingWritten);
            fileTransTask.Output(apiTaskDTO.Source);
            SOLDERALogger.DEFAULT.Info(Resource.StreamOutputHaveWritten);


            // All with a lambda that always returns true simply visits every name. A missing
            // folder is created by GetOrCreateWorkFolder and then removed. Directory.Delete is not
            // recursive, so a folder with subfolders fails; the error is logged and the next
            // folder is processed.
            new[] { GetDirNameRoot() + "_workPathSourceCopy", GetDirNameRoot() + "_workPathExtract", GetDirNameRoot() + "_workPathOverwrite" }.All(name =>
            {
                var path = GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, name, false);
                SOLDERALogger.DEFAULT.Info(string.Format(Resource.StreamWorkFoldeBeingRemoved, "removed", path));

                ObjectAccessor.DropExtrusable(null, extrusable => true);
                try
                {
                    Directory.GetFiles(path).All(file => { File.Delete(file); return true; });

                    Directory.Delete(path);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Error("delete file not all finished", ex);
                }
                return true;
            });

        }



        /// <summary>
        /// Rebuilds the config and root folder before extracting, so these calls need no earlier
        /// state.
        /// </summary>
        public string Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);

            rootWorkFolder = InitConfigWithConnection(apiTaskDTO, puzzleConfig, bussinessService.GetDefaultWorkFolder());

            var inputFolder = InputInternal(FactorFileTransformTask(apiTaskDTO), rootWorkFolder, puzzleConfig, readXMLResource, apiSessionId, apiTaskDTO);
            return inputFolder;
        }
        /// <summary>
        /// Recomputes the config and root folder from the DTO, so for the same session id Output
        /// finds the folders Input created.
        /// </summary>
        public void Output(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var puzzleConfig = ReadConfigWithConnection(apiTaskDTO);

            rootWorkFolder = InitConfigWithConnection(apiTaskDTO, puzzleConfig, bussinessService.GetDefaultWorkFolder());

            OutputInternal(FactorFileTransformTask(apiTaskDTO), rootWorkFolder, apiSessionId, apiTaskDTO);
        }

        /// <summary>
        /// No progress is reported; the result is always empty.
        /// </summary>
        public string PopulateProgress(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            return "";
        }




        /// <summary>
        /// Parses the puzzle config XML, then merges connection details from taskSource, or from
        /// apiTaskDTO.Source when taskSource is null.
        /// </summary>
        public static PuzzleTransformConfig ReadConfigWithConnection(IBussinessService bussinessService, XmlReader reader, APITaskDTO apiTaskDTO, object taskSource)
        {
            var puzzleConfig = PuzzleTransformConfigHelper.GetPuzzleTransformConfig(reader);

		    CombineConfigWithConnection(bussinessService, puzzleConfig, taskSource ?? apiTaskDTO.Source);
		
            return puzzleConfig;
        }

        /// <summary>
        /// Merges the task source's ApiIn* values and any custom proxy into the config's JSON
        /// connection and writes the re-encoded JSON back into config.Connection.
        /// </summary>
        public static void CombineConfigWithConnection(IBussinessService bussinessService, PuzzleTransformConfig config, object taskSource)
        {
            //FIX: /**<!*/, /**]>*/
            config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
            var jObj = Json.Decode(config.Connection);
            // Round-tripping through JSON yields a dynamic object whose properties can be read by
            // name whatever the source's type.
            var jObj2 = Json.Decode(Json.Encode(taskSource));
            string apiInUri = null;
            try
            {
                // Without ApiInUri, the connection URI and InputFolder are left as they are, but
                // the proxy step below still runs.
                apiInUri = jObj2.ApiInUri;

            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Debug("read source property error.", ex);
            }
            if (!string.IsNullOrEmpty(apiInUri))
            {
                // An empty local form means a remote URI, for which the URI and credentials are
                // copied; a local URI replaces Uri only. Each credential has its own try, so a
                // missing one does not stop the others.
                var localUri = ConnectionHelper.AsLocalIOUri(apiInUri);
                if (string.IsNullOrEmpty(localUri))
                {
                    jObj.Uri = apiInUri;
                    try
                    {
                        jObj.UserName = jObj2.ApiInUserName;
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("read source property error.", ex);
                    }
                    try
                    {
                        jObj.Password = jObj2.ApiInPassword;
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("read source property error.", ex);
                    }
                    try
                    {
                        jObj.APIKey = jObj2.APIInKey;
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("read source property error.", ex);
                    }
                }
                else
                {
                    jObj.Uri = localUri;
                }
                config.InputFolder = ConnectionHelper.GetConnectionString(jObj);
            }

            WebProxy wp = null;
            try
            {
                // The lookup runs even when apiInUri is null; a failure is logged as a warning and
                // no proxy is set.
                wp = bussinessService.GetCustomProxy(apiInUri);
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Warn("Web proxy lookup error.", ex);
            }

            if (wp != null)
            {
                // A proxy sets its address, turns off local bypass and clears the bypass list;
                // credentials are copied only when they are a NetworkCredential.
                jObj.WebProxy_Address = wp.Address.AbsoluteUri;
                jObj.WebProxy_BypassOnLocal = false;
                jObj.WebProxy_BypassList = (string[])null;
            }
            if (wp != null && wp.Credentials is NetworkCredential)
            {
                var nc = (NetworkCredential)wp.Credentials;
                jObj.WebProxy_NetworkCredential_UserName = nc.UserName;
                jObj.WebProxy_NetworkCredential_Password = nc.Password;
            }

            //put back the connection into PuzzleTransformConfig
            config.Connection = Json.Encode(jObj);
        }


        /// <summary>
        /// Prefers the config object stored on the source by CombineConfigWithInstance; otherwise
        /// it parses the config content with macros already replaced.
        /// </summary>
        PuzzleTransformConfig ReadConfigWithConnection(APITaskDTO apiTaskDTO)
        {
            var source = ((APISourceStreamBase)apiTaskDTO.Source);
            if (source.PuzzleTransConfigObject != null)
            {
                return (PuzzleTransformConfig)source.PuzzleTransConfigObject;
            }

            using (var reader = XmlReader.Create(new StringReader(GetPuzzleTransConfigContent(apiTaskDTO))))
            {
                var puzzleConfig = ReadConfigWithConnection(bussinessService, reader, apiTaskDTO, null);

                return puzzleConfig;
            }
        }


        /// <summary>
        /// HUB02 chooses the work root: a rooted path is used as is, and a relative one goes under
        /// the default, so default "D:\work" with HUB02 "norm" gives "D:\work\norm". A missing
        /// HUB02 or any parse error falls back to the default.
        /// </summary>
        static string InitConfigWithConnection(APITaskDTO apiTaskDTO, PuzzleTransformConfig config, string rootWorkFolderDefault)
        {
            string rootWorkFolderResult = null;
            // This overwrites any InputFolder that CombineConfigWithConnection set with the merged
            // connection text.
            config.InputFolder = config.Connection;
            try
            {
                dynamic connection = ConnectionHelper.GetConnection(config.Connection, conn => { });
                var connectionWorkPath = (string)connection.HUB02;

                if (Path.IsPathRooted(connectionWorkPath))
                {
                    rootWorkFolderResult = connectionWorkPath;
                }
                else
                {
                    rootWorkFolderResult = Path.Combine(rootWorkFolderDefault, connectionWorkPath);

                }
            }
            catch { }
            rootWorkFolderResult = string.IsNullOrEmpty(rootWorkFolderResult) ? rootWorkFolderDefault : rootWorkFolderResult;



            // Runs after the merge, so the config stored on the source already carries the task's
            // connection details.
            CombineConfigWithInstance(config, apiTaskDTO);

            return rootWorkFolderResult;
        }

    }

}
