/*
 * Runs a group of child API tasks as one stack task and combines their results in one work folder.
 * The stack task's Source holds a dictionary mapping each child DTO to its business object. Input
 * drives the steps in order: each child is initialized and connection-tested, the children extract
 * in parallel, their CSV files are moved into one folder, and their queries.txt XML files are
 * merged into one. The static tasksExtractOutput, keyed by session id, carries each child's output
 * folder between these steps and is cleared at the end. GetStackAPITaskDTO builds such a stack
 * task from an existing DTO, an XML string or a file.
 */
using SOLDERA.Common.API.ConfigItem;
using SOLDERALog;
using torsatra.Common.DTO.Jober.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace SOLDERA.Common.API.APIStack
{
    /// <summary>
    /// GetStackAPITaskDTO rethrows this type to its caller, while it logs other errors from loading
    /// stack XML and returns null.
    /// </summary>
    public class ConfigParseException : Exception
    {
        public ConfigParseException(string message) : base(message) { }
        public ConfigParseException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class StackBussiness : IAPITaskBussiness
    {
        /// <summary>
        /// Set by Init; handed to every child in InitWithTasks and asked for the default work
        /// folder in MergeCSVExtractOutput.
        /// </summary>
        IBussinessService bussinessService;

        #region configuration
        Func<string, string> readXMLResource;

        /// <summary>
        /// Overwritten by each MergeCSVExtractOutput call with the default work folder plus the
        /// APIStackExtractor subfolder.
        /// </summary>
        string rootWorkFolder;
        #endregion

        public StackBussiness(IBussinessService bussinessService)
        {
            Init(bussinessService);
        }

        public void Init(IBussinessService bussinessService)
        {
            this.bussinessService = bussinessService;
        }

        /// <summary>
        /// A stack node names no source of its own: only its connection values are taken.
        /// </summary>
        public DataSourceAPI CreateDataSourceAPI(DataSourceConfig dataSourceConfig)
        {
            return DataSourceConfig.CreateDataSourceAPI<DataSourceAPI>(dataSourceConfig);
        }

        /// <summary>
        /// Gives each child this stack's service before ExtractTasksCSVFiles tests and runs them; a
        /// Source that is not the child map makes the cast throw InvalidCastException.
        /// </summary>
        void InitWithTasks(APITaskDTO apiTaskDTO)
        {
            Dictionary<APITaskDTO, IAPITaskBussiness> apiBussinessDTOs = (Dictionary<APITaskDTO, IAPITaskBussiness>)apiTaskDTO.Source;
            foreach (KeyValuePair<APITaskDTO, IAPITaskBussiness> apiBussinessDTO in apiBussinessDTOs)
            {
                var bussinessP = apiBussinessDTO.Value;
                bussinessP.Init(bussinessService);
            }
        }

        /// <summary>
        /// Builds a label such as TypeName@12345 from the DTO's runtime type and hash code;
        /// TestConnection keys results by it, so two children with the same label keep only the
        /// later result.
        /// </summary>
        static string GetTaskDisplayName(APITaskDTO apiTaskDTO) {
            var key = apiTaskDTO;
            return  key.GetType().Name + "@" + key.GetHashCode();
        }

        public static Dictionary<int, Dictionary<APITaskDTO, string>> TasksExtractOutput
        {
            get { return tasksExtractOutput; }
        }
        /// <summary>
        /// Shared by all instances and sessions: maps a session id to that session's map from child
        /// DTO to output folder. ExtractTasksCSVFiles fills it, MergeCSVExtractOutput and
        /// MergeQueriesTxt read it, and Input removes the entry; ExtractTasksCSVFiles and Input
        /// lock it when writing.
        /// </summary>
        static Dictionary<int, Dictionary<APITaskDTO, string>> tasksExtractOutput = new Dictionary<int, Dictionary<APITaskDTO, string>>();


        /// <summary>
        /// Returns the APIStackExtractor subfolder of the given default folder; the task argument
        /// is not read.
        /// </summary>
        static string InitConfigWithConnection(APITaskDTO apiTaskDTO, string rootWorkFolderDefault) {
            string rootWorkFolder = Path.Combine(rootWorkFolderDefault, "APIStackExtractor");
            return rootWorkFolder;
        }

        /// <summary>
        /// create queries.txt
        /// </summary>
        /// <param name="apiSessionId"></param>
        /// <param name="apiTaskDTO"></param>
        /// <returns></returns>
        public string Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            //Extract
            var dictTaskExtratOutput = ExtractTasksCSVFiles(apiSessionId, apiTaskDTO);

            //Merge
            string result = MergeCSVExtractOutput(apiSessionId, apiTaskDTO);

            //Cache queries.txt with ApiStackInfo
            GenerateQueriesTxt(apiSessionId, result, apiTaskDTO);
            // The child folders are deleted only after GenerateQueriesTxt, because MergeQueriesTxt
            // still reads each child's queries.txt from them; their CSV files were already moved
            // out by the merge.
            foreach (var extractOutputP in dictTaskExtratOutput.Values)
            {
                Directory.Delete(extractOutputP, true);
            }
            // Removing the session entry keeps the static map from growing; if an earlier step
            // throws, the child folders and the entry are left in place.
            lock (tasksExtractOutput)
            {
                if (tasksExtractOutput.ContainsKey(apiSessionId))
                {
                    tasksExtractOutput.Remove(apiSessionId);
                }
            }

            return result;
        }

        /// <summary>
        /// Extract tasks and cahce dictionary in memory.key = apiSessionId
        /// </summary>
        /// <param name="apiSessionId"></param>
        /// <param name="apiTaskDTO"></param>
        /// <returns></returns>
        public Dictionary<APITaskDTO, string> ExtractTasksCSVFiles(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            // Children are initialized and then tested one by one first, so a failed test throws
            // before any extraction starts.
            InitWithTasks(apiTaskDTO);
            TestConnection(apiTaskDTO, bussinessService);

            //Extract
            Dictionary<APITaskDTO, IAPITaskBussiness> tasks = (Dictionary<APITaskDTO, IAPITaskBussiness>)apiTaskDTO.Source;
            Dictionary<APITaskDTO, string> extractOutput = new Dictionary<APITaskDTO, string>();
            // When one child's Input throws, cts.Cancel makes iterations that have not yet started
            // stop at ThrowIfCancellationRequested, and Parallel.ForEach throws once the running
            // iterations end.
            CancellationTokenSource cts = new CancellationTokenSource();
            ParallelOptions po = new ParallelOptions();
            po.CancellationToken = cts.Token;
            Parallel.ForEach(tasks, po, task =>
            {
                IAPITaskBussiness bussinessP = task.Value;
                string outputP;
                try
                {
                    po.CancellationToken.ThrowIfCancellationRequested();
                    outputP = bussinessP.Input(apiSessionId, task.Key);
                }
                catch
                {
                    cts.Cancel();
                    throw;
                }
                // The lock also guards extractOutput, since Dictionary is not safe for concurrent
                // writes; the same extractOutput instance is stored under the session id on every
                // iteration.
                lock (tasksExtractOutput)
                {
                    extractOutput[task.Key] = outputP;
                    tasksExtractOutput[apiSessionId] = extractOutput;
                }
            });
            return extractOutput;
        }

        /// <summary>
        /// merge all csv queries resulted from extractions, and save in a new folder. Return the path of the combined folder.
        /// </summary>
        /// <param name="apiSessionId"></param>
        /// <param name="apiTaskDTO"></param>
        public string MergeCSVExtractOutput(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            rootWorkFolder = InitConfigWithConnection(apiTaskDTO, bussinessService.GetDefaultWorkFolder());
            // The session's folder under rootWorkFolder receives all merged CSV files and later
            // queries.txt; its path is the value returned.
            string workPathResult = BussinessHelper.Default.GetOrCreateWorkFolder(apiSessionId, rootWorkFolder, "APIStack_workPathSourceCopy", true);
            //queries name and queries path
            Dictionary<string/*queriesName*/, string[]/*queriesPath*/> queriesPathGroup = tasksExtractOutput[apiSessionId].SelectMany(i =>
            {
                // The group key drops all trailing digits, so "orders", "orders1" and "orders12"
                // share the key "orders".
                return (from ii in Directory.GetFiles(i.Value)
                        where ii.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase)
                        select ii.Substring(0, ii.Length - ".csv".Length));
            }).GroupBy(i => Path.GetFileName(i.Substring(0, i.Length - Regex.Match(i, @"\d*$").Value.Length)))
            .ToDictionary(i => i.Key, i => i.Select(ii => ii + ".csv").ToArray());

            //Move Source To new folder
            foreach (string queriesNameP in queriesPathGroup.Keys)
            {
                // Files in a group are renamed by position in enumeration order: for example
                // A/orders.csv, A/orders1.csv and B/orders.csv from two children become
                // orders.csv, orders1.csv and orders2.csv in workPathResult.
                int queryArrorderP = 0;
                foreach (var fileP in queriesPathGroup[queriesNameP])
                {
                    File.Move(fileP, Path.Combine(workPathResult, queriesNameP + (queryArrorderP == 0 ? "" : queryArrorderP.ToString()) + ".csv"));
                    queryArrorderP++;
                }
            }

            return workPathResult;
        }

        /// <summary>
        /// Writes the merged XML as queries.txt in the merged folder; tasksExtractOutput must still
        /// hold the session's entry when this runs.
        /// </summary>
        static void GenerateQueriesTxt(int apiSessionId, string workPathExtract, APITaskDTO apiTaskDTO)
        {
            string queriesTxtContent = MergeQueriesTxt(apiSessionId, apiTaskDTO);
            File.WriteAllText(Path.Combine(workPathExtract, "queries.txt"), queriesTxtContent);
        }

        /// <summary>
        /// [Mid->merge]
        /// merge queries file
        /// </summary>
        public static string MergeQueriesTxt(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            //All configuration files
            Dictionary<APITaskDTO, XmlDocument> xmlDocuments = tasksExtractOutput[apiSessionId].ToDictionary(i => i.Key, i =>
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by a
                // child's file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(Path.Combine(i.Value, "queries.txt"));
                return xmlDoc;
            });

            //Primary Source Configuration File
            Dictionary<APITaskDTO, IAPITaskBussiness> tasks = (Dictionary<APITaskDTO, IAPITaskBussiness>)apiTaskDTO.Source;
            // The primary document belongs to the child whose DataSourceConfig.IsPrimary is "1";
            // each child's Source must be a DataSourceAPI. SingleOrDefault throws if more than one
            // child is marked, and if none is, the null key makes the dictionary lookup throw.
            XmlDocument primarySourceConfiguration = xmlDocuments[tasks.Keys.Where(i => ((torsatra.Common.DTO.Jober.DataSource.DataSourceAPI)i.Source).DataSourceConfig.IsPrimary == "1").SingleOrDefault()];

            //Secondary Source Configuration File
            XmlDocument[] secondarySourceConfiguration = xmlDocuments.Values.Except(new XmlDocument[] { primarySourceConfiguration }).ToArray();

            //Dispose the primary source configuration
            XmlDocument resultConfiguration = new XmlDocument();
            // Reloading from OuterXml gives a separate copy, so the primary child's document is
            // not changed.
            resultConfiguration.LoadXml(primarySourceConfiguration.OuterXml);
            // Each file needs a configuration root with a Tables child; otherwise SelectSingleNode
            // returns null and the next call throws NullReferenceException.
            XmlNode resultTableCollection = resultConfiguration.SelectSingleNode("configuration").SelectSingleNode("Tables");

            //Dispose the secondary source configuration
            Dictionary<string/*type*/, XmlElement> allTableNodes = resultTableCollection.SelectNodes("Table").Cast<XmlElement>().ToDictionary<XmlElement, string, XmlElement>(i => BussinessHelper.Default.GetAttributeValue(i, "Type"), i => i);     //table name
            // Tables are keyed by their Type attribute: duplicate types within the primary make
            // ToDictionary throw, while among secondary files the first table of each type is
            // kept.
            Dictionary<string, XmlElement> secTableNodes = secondarySourceConfiguration.SelectMany(i => i.SelectSingleNode("configuration").SelectSingleNode("Tables").SelectNodes("Table").Cast<XmlElement>()).GroupBy(i => BussinessHelper.Default.GetAttributeValue(i, "Type")).ToDictionary(i => i.Key, i => i.First());
            foreach (string type in secTableNodes.Keys)
            {
                if (!allTableNodes.ContainsKey(type))
                {
                    // Primary tables win on type clashes; secondary ones are appended only for new
                    // types, and ImportNode with deep set to false copies just the Table element
                    // and its attributes, not its children. For example primary Orders and
                    // Customers plus secondary Orders and Items give Orders, Customers and Items.
                    allTableNodes[type] = (XmlElement)resultTableCollection.AppendChild(resultConfiguration.ImportNode(secTableNodes[type], false));
                }
            }

            foreach (string type in allTableNodes.Keys)
            {
                // Connection attributes are stripped from every table in the result, primary and
                // imported alike.
                allTableNodes[type].RemoveAttribute("Connection");
            }

            // The declaration is prepended by hand because XElement.ToString omits it; the rest is
            // re-serialized with XElement's indentation.
            string xml = @"<?xml version=""1.0"" encoding=""utf-8""?>" + "\r\n";
            xml += XElement.Parse(resultConfiguration.OuterXml).ToString();
            return xml;
        }

        public void Output(int apiSessionId, APITaskDTO apiTaskDTO)
        {
        }

        public string PopulateProgress(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            return "";
        }

        public int Start(APITaskDTO apiTaskDTO)
        {
            // Only hands out the next id from MessageQueue.FactorNextTaskId; no task work starts
            // here.
            return MessageQueue.FactorNextTaskId();
        }

        /// <summary>
        /// Returns an empty string on success, otherwise the combined error text, which is also
        /// logged.
        /// </summary>
        public string TestConnection(APITaskDTO apiTaskDTO)
        {
            try
            {
                TestConnection(apiTaskDTO, bussinessService);
                return "";
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error("StackBusiness Error. Test Connection falied.", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Tests the children one after another and keeps only non-empty results as label:message
        /// lines joined with CRLF; if any child reported a message, all such lines are thrown
        /// together in one Exception.
        /// </summary>
        static void TestConnection(APITaskDTO apiTaskDTO, IBussinessService bussinessService) {
            Dictionary<APITaskDTO, IAPITaskBussiness> tasks = (Dictionary<APITaskDTO, IAPITaskBussiness>)apiTaskDTO.Source;
            Dictionary<string, string> tasksResult = new Dictionary<string, string>();
            Action<KeyValuePair<APITaskDTO, IAPITaskBussiness>> testConnectionAct = task =>
            {
                IAPITaskBussiness bussinessP = task.Value;
                tasksResult[GetTaskDisplayName(task.Key)] = bussinessP.TestConnection(task.Key);
            };
            foreach (KeyValuePair<APITaskDTO, IAPITaskBussiness> task in tasks)
            {
                testConnectionAct(task);
            }
            string returnMsg = string.Join("\r\n", tasksResult.Where(i => !string.IsNullOrEmpty(i.Value)).Select(i => i.Key + ":" + i.Value));
            if (!string.IsNullOrEmpty(returnMsg))
            {
                throw new Exception(returnMsg);
            }
        }


        /// <summary>
        /// True at once when Source already holds the child map; otherwise true only if the XML or
        /// file yields a stack task. A ConfigParseException from parsing propagates.
        /// </summary>
        public bool IsStackConnection(APITaskDTO apiTaskDTO, string configFilePath, string configFileXml) {
            if (apiTaskDTO != null && apiTaskDTO.Source is Dictionary<APITaskDTO, IAPITaskBussiness>) {
                return true;
            }
            APITaskDTO apiStackAPITaskDTO = GetStackAPITaskDTO(apiTaskDTO, configFilePath, configFileXml);
            if (apiStackAPITaskDTO == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// get Stack APITask from apiTaskDTO/file path/file xml in turn.
        /// </summary>
        /// <param name="apiTaskDTO"></param>
        /// <param name="configFilePath"></param>
        /// <param name="configFileXml"></param>
        /// <returns></returns>
        public APITaskDTO GetStackAPITaskDTO(APITaskDTO apiTaskDTO, string configFilePath, string configFileXml)
        {
            // Sources are tried in order: a DTO already holding the child map is returned as is,
            // then configFileXml, then the file at configFilePath.
            if (apiTaskDTO != null && apiTaskDTO.Source is Dictionary<APITaskDTO, IAPITaskBussiness>) {
                return apiTaskDTO;
            }
            if (!string.IsNullOrEmpty(configFileXml))
            {
                StackConfig stackConfig = null;
                try
                {
                    SOLDERA.Common.API.ConfigItem.ParameterTable parameterTable = new SOLDERA.Common.API.ConfigItem.ParameterTable(() => (SOLDERALog.SOLDERALogger.DEFAULT), SOLDERA.Common.API.ConfigItem.ParameterTable.FormatKeyDefault);
                    // With a task given, the XML first goes through EscapeObject with that task's
                    // Source; without one it is parsed as is.
                    stackConfig = StackConfig.LoadXml(apiTaskDTO == null ? configFileXml : parameterTable.EscapeObject(apiTaskDTO.Source, configFileXml), true);
                }
                catch (ConfigParseException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Other failures are only logged at debug level together with the XML, leaving
                    // stackConfig null so the method returns null.
                    SOLDERALogger.DEFAULT.Debug("Get task for APIStack from xml falied.\r\n" + configFileXml, ex);
                }
                if (stackConfig == null)
                {
                    return null;
                }
                APITaskDTO apiTaskDTOresult = new APITaskDTO()
                {
                    Source = StackConfig.LoadAPITasks(stackConfig)
                };
                return apiTaskDTOresult;
            }
            else if (!string.IsNullOrEmpty(configFilePath))
            {
                // The file's text goes through the XML branch, with the same task passed on.
                return GetStackAPITaskDTO(apiTaskDTO, null, File.ReadAllText(configFilePath));
            }
            return null;
        }
    }
}
