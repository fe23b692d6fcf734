/*
 * Pulls inventory records from a paged REST API and writes them to comma-separated files.
 * XMLConfigParser turns an XML configuration into a Conf holding authentication settings, a
 * per-table map of resource URL to source-key/destination pairs, per-table fetch sizes and a
 * pass-through table fragment. TestILMTConnection reads the same configuration to obtain a token.
 * ReadAndExecute walks each configured table and URL page by page, drops expired records, merges
 * rows when a table has several URLs, and maps each row onto a model class found by name through
 * reflection or onto a dynamic pass-through row. Writers are opened once per output path, shared
 * across pages through a dictionary, and disposed when the run ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RestSharp;
using RestSharp.Deserializers;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Dynamic;
using System.Reflection;
using torsatra.Common.IO;
using SOLDERA.API.ILMT.Model;
using System.Collections;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Runtime;
using SOLDERA.API.ILMT.flattenJSONModel;
using torsatra.Common.DTO.Jober.DataSource;
using SOLDERA.Common.API;
using SOLDERALog;

namespace SOLDERA.API.ILMT
{
    /// <summary>
    /// Declares no fields, so every method works only on its arguments, the logger, and the files
    /// and services it calls; instance and static members can be called in any order.
    /// </summary>
    public class HelperClient
    {
        #region API Connection Methods
        /// <summary>
        /// Loads the XML file at configFilePath and hands it to the XDocument overload; a missing
        /// or malformed file throws from XDocument.Load before anything is logged.
        /// </summary>
        public static string TestILMTConnection(string configFilePath, APITaskDTO apiTaskDTO)
        {
            return TestILMTConnection(XDocument.Load(configFilePath), apiTaskDTO);
        }

        /// <summary>
        /// Returns the token that later requests splice into their URLs. The task's source must be
        /// an APISourceILMT, and a null doc returns null without contacting the server.
        /// </summary>
        public static string TestILMTConnection(XDocument doc, APITaskDTO apiTaskDTO)
        {

            SOLDERALogger.DEFAULT.Info("");
            SOLDERALogger.DEFAULT.Info("");
            SOLDERALogger.DEFAULT.Info("Testing ILMT API Server Connection");

            string testToken = null;

            if (doc != null)
            {
                
                // The cast throws InvalidCastException when the task's source is another type; the
                // URL check then makes an empty URL fail before any request is built.
                APISourceILMT source = ((APISourceILMT)apiTaskDTO.Source);
                if (string.IsNullOrEmpty(source.Url))
                {
                    throw new Exception("API URL is not specified");
                }

                IDeserializer v = null;
                HelperClient ping = new HelperClient();
                // A null deserializer is passed because responses are handled here as raw strings.
                var s = new BaseClient(v, source.Url);
                var cmd = new RestRequest();

                // The whole configuration is parsed only to read the authentication block: the
                // login resource, the expected key text and the timeout.
                Conf Conf = ping.XMLConfigParser(doc);
                Auth Authc = Conf.auth;
                int clientTimeOut = 0;
                // An absent or non-numeric TimeOut leaves clientTimeOut at 0, and that 0 is
                // assigned to the client as is.
                int.TryParse(Conf.auth.clientTimeOut, out clientTimeOut);
                s.Timeout = clientTimeOut;

                // Only the two auth types compared here yield a token; any other ApiInAuthType
                // leaves testToken null.
                if ((source as DataSourceAPI).ApiInAuthType == APIAuthTypeOptions.UPP.ToString())
                {
                    // The login resource comes from the Authentication Field's Source attribute
                    // and is resolved against source.Url.
                    cmd.Resource = Authc.authSource;
                    // A dynamic JObject makes user and password JSON properties, so the body goes
                    // out as a JSON object with those two members.
                    dynamic json = new Newtonsoft.Json.Linq.JObject();
                    json.user = source.Username;
                    json.password = source.Pwd;
                    cmd.Method = RestSharp.Method.POST;
                    cmd.RequestFormat = DataFormat.Json;
                    cmd.AddHeader("Accept", "application/json");
                    // Clearing Parameters leaves the JSON body as the only parameter on the
                    // request.
                    cmd.Parameters.Clear();
                    cmd.AddParameter("application/json; charset=utf-8", json, ParameterType.RequestBody);
                    string output = s.Get(cmd);

                    if (output != null)
                    {
                        // The raw response must contain the configured Key text, compared ignoring
                        // case, before it is parsed; without it the token stays null and nothing
                        // throws. For example, with Key "token" a body of {"token":"abc"} passes
                        // and yields "abc".
                        bool match = output.IndexOf(Authc.authKey, StringComparison.OrdinalIgnoreCase) >= 0;
                        if (match)
                        {

                            dynamic jo = null;
                            // JObject.Parse throws on a body that contains the key text but is not
                            // a JSON object, and that exception reaches the caller.
                            jo = JObject.Parse(output);
                            if (jo.token != null)
                            {
                                testToken = jo.token;
                            }

                        }
                    }
                }
                else if ((source as DataSourceAPI).ApiInAuthType == APIAuthTypeOptions.AuthCode.ToString())
                {
                    // Code-based auth makes no request and returns the configured key as the
                    // token, so this branch does not show that the server is reachable.
                    testToken = (source as DataSourceAPI).ApiInKey;
                }
                
            }

            return testToken; // if the token is null, that means the connection test failed 

        }

        #endregion

        /// <summary>
        /// Loads the file and delegates to the XDocument overload.
        /// </summary>
        public Conf XMLConfigParser(string configFilePath)
        {
            return XMLConfigParser(XDocument.Load(configFilePath));
        }

        /// <summary>
        /// Builds a Conf in one pass over the document. Only XmlException is caught and logged, and
        /// the Conf built so far is still returned. Other exceptions propagate to the caller, such
        /// as NullReferenceException from a missing Name element or Field attribute.
        /// </summary>
        public Conf XMLConfigParser(XDocument doc)
        {
            Conf ConfigObject = new Conf();

            Auth auth = new Auth();

            Settings settings = new Settings();

            try
            {

                // One processJSON instance normalises every Field Key through convertKey.
                processJSON process = new processJSON();

                // The outer key is the table Name and the inner key a Field's Source URL. Each
                // list holds every Key/Destination pair configured for that URL.
                Dictionary<string, Dictionary<string, List<MappedValue>>> apiDict = new Dictionary<string, Dictionary<string, List<MappedValue>>>();

                StringBuilder passThrough = new StringBuilder();

                // The pass-through fragment starts with the document's declaration and re-emits
                // the root's first and last attributes on a fresh configuration element.
                passThrough.Append(doc.Declaration);
                passThrough.AppendLine();
                passThrough.Append("<configuration ").Append(doc.Root.FirstAttribute).Append(" ").Append(doc.Root.LastAttribute).Append(" >");
                passThrough.AppendLine();
                passThrough.Append("<Tables>");

                //going to do passthrough for all tables marked passthrough
                var passthrough_tables = doc.Descendants("Custom");
                // Each Custom element anywhere in the document is appended whole as XML text, in
                // document order.
                foreach (var passthrough_table in passthrough_tables)
                {
                    passThrough.Append(passthrough_table);
                }

                //weird as lowlevel implementation would expect use of Table element to differentiate passthrough. 
                passThrough.Replace("Custom", "Table");
                // The Replace above renames every occurrence of the text Custom in the fragment,
                // including any inside attribute values or element content, not only element
                // names.
                ConfigObject.passThrough = passThrough;

                //Apply Authentication

                foreach (var authDesc in doc.Descendants("Authentication"))
                {
                    if (authDesc != null)
                    {
                        // When several Authentication elements or Fields exist, each overwrites
                        // the earlier values, so the last Field in document order wins.
                        foreach (XElement authSrc in authDesc.Elements("Field"))
                        {
                            if (authSrc != null)
                            {
                                // Value is already a string. A Field missing its Source, Key or
                                // TimeOut attribute throws NullReferenceException here.
                                auth.authSource = authSrc.Attribute("Source").Value.ToString();
                                auth.authKey = authSrc.Attribute("Key").Value.ToString();
                                auth.clientTimeOut = authSrc.Attribute("TimeOut").Value.ToString();
                            }
                        }
                    }

                }


                ConfigObject.auth = auth;

                ConfigObject.TableSettings = new Dictionary<string, TableSettings>();

                // If WaitForProgressMinutes is missing or not an integer, Settings keeps the value
                // it was constructed with, and the warning reports that value.
                try
                {
                    // Gets the value of waitforprogressminutes 
                    settings.WaitForProgressMinutes = Int32.Parse(doc.Element("configuration").Element("Settings").Element("WaitForProgressMinutes").Value);
                    SOLDERALogger.DEFAULT.Info(string.Format("------> Using WaitForProgressMinutes in {0} from settings.", settings.WaitForProgressMinutes));

                }
                catch (Exception e)
                {
                    // We do not have the settings or the settings are not proper. use the default.
                    SOLDERALogger.DEFAULT.Warn(string.Format("------> Can not read the settings of WaitForProgressMinutes. using default in {0}", settings.WaitForProgressMinutes), e);
                }

                // settings is stored even when parsing fell back to its initial value.
                ConfigObject.settings = settings;

                //Get Tables to map to

                foreach (var endpointsDesc in doc.Descendants("Table"))
                {
                    // Tables are read from the original document, so Custom elements copied into
                    // the pass-through fragment never enter apiDict.
                    Token t = new Token();

                    t.Name = endpointsDesc.Element("Name").Value.ToString();

                    // A TableSettings is created for every Table, but it is stored only when the
                    // table name is new.
                    var tableSetting = new TableSettings(t.Name);

                    var fetchSizeNode = endpointsDesc.Element("FetchSize");
                    // A FetchSize that is missing, non-numeric, zero or negative leaves the
                    // TableSettings default. For example, "500" sets 500 and "0" is ignored.
                    if (fetchSizeNode != null)
                    {
                        var x = 0;
                        Int32.TryParse(endpointsDesc.Element("FetchSize").Value.ToString(), out x);
                        if (x > 0)
                        {
                            tableSetting.FetchSize = x;
                        }
                    }

                    // A later Table whose name was already seen is skipped entirely, so the first
                    // definition wins.
                    if (!apiDict.ContainsKey(t.Name))
                    {   

                        foreach (XElement endpointDesc in endpointsDesc.Elements("Field"))
                        {

                            // Fields are grouped by Source: the first Field for a URL creates its
                            // list and later ones with the same Source append to it. For example,
                            // two Fields with the same Source and Keys a and b produce one list of
                            // two MappedValues in document order.
                            if (!t.SourceMapValueDict.ContainsKey(endpointDesc.Attribute("Source").Value.ToString()))
                            {

                                MappedValue mappedValue = new MappedValue();

                                List<MappedValue> mapValue = new List<MappedValue>();

                                // Key is normalised by convertKey, while Destination is kept as
                                // written; Destination later names the model property or output
                                // column.
                                mappedValue.Key = process.convertKey(endpointDesc.Attribute("Key").Value.ToString());
                                mappedValue.Destination = endpointDesc.Attribute("Destination").Value.ToString();
                                mapValue.Add(mappedValue);

                                t.SourceMapValueDict.Add(endpointDesc.Attribute("Source").Value.ToString(), mapValue);

                            }
                            else
                            {

                                List<MappedValue> currentValueList;
                                // The ContainsKey check above guarantees the entry exists, so
                                // currentValueList is the list already stored for this Source.
                                bool valueExists = t.SourceMapValueDict.TryGetValue(endpointDesc.Attribute("Source").Value.ToString(), out currentValueList);
                                if (valueExists) currentValueList = currentValueList;

                                MappedValue mappingValue = new MappedValue();
                                mappingValue.Key = process.convertKey(endpointDesc.Attribute("Key").Value.ToString());
                                mappingValue.Destination = endpointDesc.Attribute("Destination").Value.ToString();
                                currentValueList.Add(mappingValue);

                                // The list is the same instance already held in the dictionary, so
                                // this assignment leaves the appended contents in place.
                                t.SourceMapValueDict[endpointDesc.Attribute("Source").Value.ToString()] = currentValueList;
                            }

                        }


                        // The Source map is stored by reference, and its settings are stored under
                        // the same name. This keeps apiDict and TableSettings keyed alike, and
                        // ReadAndExecute relies on tableSets[key] existing for every apiDict key.
                        apiDict.Add(t.Name, t.SourceMapValueDict);
                        ConfigObject.TableSettings.Add(t.Name, tableSetting);
                    }
                }

                ConfigObject.apiDict = apiDict;

            }
            catch (XmlException e)
            {
                // Only the message is logged. The partly filled Conf is returned, with any member
                // not reached yet left as Conf initialises it.
                SOLDERALogger.DEFAULT.Error(e.Message);
            }

            return ConfigObject;
        }

        /// <summary>
        /// Returns a map from cluster id text to cluster name, used to fill ClusterName in
        /// pass-through rows. Each call issues one GET, and a null response returns an empty map.
        /// </summary>
        public Dictionary<string, object> getClusterData(string token, BaseClient c)
        {

            Dictionary<string, object> clstrIDNameMap = new Dictionary<string, object>();

            //first call to query cluster table

            // ILMT 9.2.6 modified to fix HTTP 500 error (api_token)
            string queryc = "api/sam/clusters?token={$}&columns[]=id&columns[]=name";
            // The token is spliced unencoded into the {$} placeholder, and the two columns[]
            // parameters request only id and name.
            queryc = queryc.Replace("{$}", token);
            RestRequest cmdc = new RestRequest(queryc, RestSharp.Method.GET);
            string cluster = c.Get(cmdc);

            if (cluster != null)
            {

                // The body must be a JSON object, or JObject.Parse throws and the exception
                // reaches the caller.
                IDictionary<string, JToken> clusterJO = JObject.Parse(cluster);

                foreach (KeyValuePair<string, JToken> entry in clusterJO)
                {
                    string name = entry.Key;

                    // Any top-level property whose name contains "total", ignoring case, is
                    // treated as the cluster count and only logged.
                    bool clusterSummaryFound_1 = name.ToString().IndexOf("total", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (clusterSummaryFound_1)
                    {
                        SOLDERALogger.DEFAULT.Info(string.Format("API Server returned {0} clusters", entry.Value.ToString()));
                    }

                    // Every array-valued property is read as rows; other non-array properties are
                    // ignored.
                    if (entry.Value is JArray)
                    {


                        foreach (var jsonObject in entry.Value)
                        {
                            JToken jToken = jsonObject;

                            Dictionary<string, object> keyValuePairs = jToken.ToObject<Dictionary<string, object>>();

                            object clusterIDKey;
                            keyValuePairs.TryGetValue("id", out clusterIDKey);
                            object clusterName;
                            keyValuePairs.TryGetValue("name", out clusterName);

                            // A later row with the same id overwrites the earlier name. A row
                            // without id leaves clusterIDKey null, and ToString then throws
                            // NullReferenceException. A row without name maps its id to null.
                            clstrIDNameMap[clusterIDKey.ToString()] = clusterName;
                        }
                    }
                }

            }

            return clstrIDNameMap;
        }

        /// <summary>
        /// Logs host and process details to the default logger; it reads nothing from the
        /// configuration and returns nothing.
        /// </summary>
        public static void LogMachineDetails()
        {
            Microsoft.VisualBasic.Devices.ComputerInfo compInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

            SOLDERALogger.DEFAULT.Info("------- Computer Info -------");
            SOLDERALogger.DEFAULT.InfoFormat("Machine Name:               {0}", Environment.MachineName);
            SOLDERALogger.DEFAULT.InfoFormat("Operating System:           {0}", compInfo.OSFullName);
            SOLDERALogger.DEFAULT.InfoFormat("Operating System Version:   {0}", compInfo.OSVersion);
            SOLDERALogger.DEFAULT.InfoFormat("Operating System Platform:  {0}", compInfo.OSPlatform);
            // The byte counts are divided by 1024 three times in integer arithmetic, so the
            // figures are whole gigabytes. For example, 17,179,869,184 bytes logs as 16.0.
            SOLDERALogger.DEFAULT.InfoFormat("Total Physical Memory:      {0,10:N1} GB", compInfo.TotalPhysicalMemory / 1024 / 1024 / 1024);
            SOLDERALogger.DEFAULT.InfoFormat("Available Physical Memory:  {0,10:N1} GB", compInfo.AvailablePhysicalMemory / 1024 / 1024 / 1024);
            SOLDERALogger.DEFAULT.Info("------- Extractor Info ------");

            // get the file name of the process
            string filename = Process.GetCurrentProcess().MainModule.FileName;
            var versionInfo = FileVersionInfo.GetVersionInfo(filename);
            SOLDERALogger.DEFAULT.InfoFormat("Extractor Filename:         {0}", versionInfo.FileName);
            SOLDERALogger.DEFAULT.InfoFormat("Extractor File Version:     {0}", versionInfo.FileVersion);
            SOLDERALogger.DEFAULT.InfoFormat("Extractor Product Version:  {0}", versionInfo.ProductVersion);
            SOLDERALogger.DEFAULT.Info("--------------------");
        }

        /// <summary>
        /// Integer division by 1024 twice gives whole megabytes. For example, 52,428,800 bytes logs
        /// as 50.0.
        /// </summary>
        public static void LogProcessInfo()
        {
            Process _this_proc = Process.GetCurrentProcess();
            SOLDERALogger.DEFAULT.InfoFormat("Working Set Memory: {0,1:N1} MB, Peak: {1,1:N1} MB",
                _this_proc.WorkingSet64 / 1024 / 1024,
                _this_proc.PeakWorkingSet64 / 1024 / 1024);
        }

        /// <summary>
        /// Queries the server's about resource with the token and logs the product name and version
        /// it reports. It builds its own client with a fixed 120000 timeout instead of the
        /// configured one.
        /// </summary>
        public static void LogBigFixDetails(string baseURL, string token)
        {

            string loginuri = "api/sam/about?token=" + token;
            IDeserializer v = null;
            var s = new BaseClient(v, baseURL);
            s.Timeout = 120000;

            RestRequest cmd = new RestRequest(loginuri, RestSharp.Method.GET);
            string output = s.Get(cmd);

            // The response is deserialised into a flat dictionary, and keys other than version and
            // product are ignored. When a key is absent, TryGetValue sets the out value to null,
            // replacing the "" initialiser, so a missing version throws at ToString below.
            var infoObjs = RestSharp.SimpleJson.DeserializeObject<Dictionary<string, object>>(output);
            object info_version = "";
            object info_product = "";
            infoObjs.TryGetValue("version", out info_version);
            infoObjs.TryGetValue("product", out info_product);

            SOLDERALogger.DEFAULT.Info("--- BigFix Inventory Info ---");
            SOLDERALogger.DEFAULT.InfoFormat("BigFix Product Name:        {0}", info_product);
            SOLDERALogger.DEFAULT.InfoFormat("BigFix Version:             {0}", info_version.ToString());
            SOLDERALogger.DEFAULT.Info("--------------------");
        }

        /// <summary>
        /// Extracts every table in apiDict to CSV under workPathExtract. It returns true on
        /// completion, and false after logging any exception that escapes the loops. For each table
        /// and each of its resource URLs it requests fetchSize records at a time until one of three
        /// things happens: the reported total is reached, requests keep returning nothing, or the
        /// fetched count stops growing for longer than settings.WaitForProgressMinutes. Each page
        /// is mapped, written and cleared before the next.
        /// </summary>
        public bool ReadAndExecute(string workPathExtract, Dictionary<string, Dictionary<string, List<MappedValue>>> apiDict, Auth aut, Settings settings, Dictionary<string, TableSettings> tableSets, string baseURL, string token)
        {

            // Keyed by full output path. Pages of the same table reuse the open writer, so each
            // file is created once per run and appended to across pages.
            Dictionary<string, torsatra.Common.IO.FTWriter> writers = new Dictionary<string, torsatra.Common.IO.FTWriter>();
            // Holds at most one entry, for the current table and page. It is cleared after every
            // page, so Add never meets a duplicate key.
            Dictionary<string, List<object>> csvToWrite = new Dictionary<string, List<object>>();

            Dictionary<string, object> clstrIDNameMap = new Dictionary<string, object>();

            IDeserializer v = null;
            var c = new BaseClient(v, baseURL);
            int clientTimeOut = 0;
            int.TryParse(aut.clientTimeOut, out clientTimeOut);
            // The configured timeout applies only until the per-page override below, which means
            // it covers the first page's cluster lookup.
            c.Timeout = clientTimeOut;

            // Host, server and memory details are logged once before extraction; the about request
            // uses the same token as the data requests.
            LogMachineDetails();
            LogBigFixDetails(baseURL, token);
            LogProcessInfo();

            try
            {
                foreach (string key in apiDict.Keys)
                {
                    SOLDERALogger.DEFAULT.Info(string.Format("Data Extraction started for {0}", key));
                    DateTime t1 = DateTime.Now;

                    Dictionary<string, List<MappedValue>> rList = new Dictionary<string, List<MappedValue>>();

                    // Maps each resource URL of this table to its Key/Destination pairs.
                    rList = apiDict[key];

                    List<Dictionary<string, object>> sourceData = new List<Dictionary<string, object>>();
                    // tempSourceData collects one page's rows when the table has several URLs.
                    // tempSourceDataDict keeps each such page under the running query number so
                    // AddRowsToSourceData can read it.
                    List<Dictionary<string, object>> tempSourceData = new List<Dictionary<string, object>>();
                    Dictionary<string, List<Dictionary<string, object>>> tempSourceDataDict = new Dictionary<string, List<Dictionary<string, object>>>();

                    // Maps Destination to source Key. It is filled from every URL of the table and
                    // never cleared within it, so a later URL's mapping overwrites an earlier one
                    // with the same Destination.
                    Dictionary<string, string> entityDict = new Dictionary<string, string>();
                    // queryCount runs across all URLs of the table, while loopCount and fetchCount
                    // restart for each URL.
                    var queryCount = 0;
                    // tableSets must hold this table name; XMLConfigParser stores one entry per
                    // apiDict key.
                    var fetchSize = tableSets[key].FetchSize;
                    long countForTable = 0;
                    var headerWritten = false;
                    long fetchCount = 0;
                    var loopCount = 0;
                    var errCount = 0;

                    bool fullyFetched = false;
                    long lastFetchCount = 0;
                    DateTime lastFetchCountTime = new DateTime();
                    // The stall limit. For example, WaitForProgressMinutes of 5 stops a URL once
                    // fetchCount has not grown for five minutes.
                    TimeSpan progressTimeLimit = TimeSpan.FromMinutes(settings.WaitForProgressMinutes);

                    SOLDERALogger.DEFAULT.InfoFormat("------> Extracting up to {0:N0} records at a time.", fetchSize);

                    // Passed to processFlattenedJSON on every page and read when mapping virtual
                    // machine rows. Entries gathered on earlier pages and URLs of this table
                    // therefore stay available. It is recreated for each table.
                    Dictionary<string, flattenJSONModel.GS_VIRTUAL_MACHINE> vmList = new Dictionary<string, flattenJSONModel.GS_VIRTUAL_MACHINE>();

                    foreach (string url in rList.Keys)
                    {
                        tempSourceData.Clear();
                        SOLDERALogger.DEFAULT.Info(string.Format("------> Resource used for extraction {0}", url));

                        fetchCount = 0; // Track the number of data actually fetched
                        fullyFetched = false;

                        // Resetting the progress marker for each URL keeps a stall on one URL from
                        // carrying into the next.
                        lastFetchCount = fetchCount;
                        lastFetchCountTime = DateTime.Now;

                        // recordsExpected is set only from the first page's total; later pages
                        // never update it.
                        long recordsExpected = 0L;
                        loopCount = 0;

                        while (!fullyFetched)
                        {
                            queryCount++;

                            String requestUri = null;
                            // The token replaces the URL's {$} placeholder, then offset and limit
                            // are appended with &, so the configured URL must already carry a
                            // query string. For example, fetchSize 1000 after 2000 fetched records
                            // gives &offset=2000&limit=1000. The first page sends countSwitch=2
                            // and every later page sends countSwitch=1.
                            if (url != null && !String.IsNullOrEmpty(url))
                            {
                                requestUri = url.Replace("{$}", token);
                                requestUri += "&offset=" + fetchCount.ToString();
                                requestUri += "&limit=" + fetchSize.ToString();
                                if (loopCount == 0)
                                {
                                    requestUri += "&countSwitch=2";
                                }
                                else
                                {
                                    requestUri += "&countSwitch=1";
                                }
                            }
                            // entityDict is refilled from the same mapping on every page, so its
                            // content does not change between pages of one URL.
                            List<MappedValue> mappedValueList = rList[url];

                            foreach (var value in mappedValueList)
                            {
                                entityDict[value.Destination] = value.Key;
                            }

                            string clusterID;
                            // A ClusterID destination makes every page fetch the cluster list
                            // again. Otherwise clstrIDNameMap keeps what an earlier table fetched,
                            // or stays empty.
                            entityDict.TryGetValue("ClusterID", out clusterID);

                            if (!String.IsNullOrEmpty(clusterID))
                            {
                                clstrIDNameMap = getClusterData(token, c);
                            }

                            RestRequest cmd = new RestRequest(requestUri, RestSharp.Method.GET);
                            // Every page request, and every cluster lookup after the first page,
                            // uses this fixed timeout instead of the configured one.
                            c.Timeout = 12000000;
                            string fullUri = baseURL + requestUri;
                            
                            SOLDERALogger.DEFAULT.InfoFormat("------> Calling web service: {0}", fullUri);
                            DateTime t11 = DateTime.Now;
                            // A null result is treated as a failed request and handled in the else
                            // branch below.
                            string output = c.Get(cmd);

                            string processedJSONString = "";

                            DateTime t12 = DateTime.Now;
                            SOLDERALogger.DEFAULT.InfoFormat("------> Time to query REST API: {0:N3} seconds", (t12 - t11).TotalSeconds);

                            JObject jo = null;

                            if (output != null)
                            {
                                // A non-null response resets the consecutive-failure count.
                                errCount = 0;
                                try
                                {
                                    processJSON processJF = new processJSON();
                                    // The raw body is flattened for this table name before
                                    // parsing, and that call may add entries to vmList.
                                    processedJSONString = processJF.processFlattenedJSON(output, key, vmList); // call this to flatten JSON to process within tables
                                    jo = JObject.Parse(processedJSONString);
                                }
                                catch (Exception e)
                                {
                                    // On a parse failure the error, the URI and the raw body are
                                    // logged, and jo stays null.
                                    SOLDERALogger.DEFAULT.ErrorFormat("------> Parse Exception {0}", e);
                                    SOLDERALogger.DEFAULT.ErrorFormat("------> API URI is {0}", fullUri);
                                    SOLDERALogger.DEFAULT.ErrorFormat("------> Response Object:");
                                    SOLDERALogger.DEFAULT.Error(output);
                                }

                                // Counts only this page's rows dropped by IsRecordActive.
                                long skippedInactiveCount = 0;

                                foreach (KeyValuePair<string, JToken> entry in jo)
                                {
                                    string name = entry.Key;

                                    // A top-level property whose name contains "total" is read as
                                    // the record count, on the first page only. A value that does
                                    // not parse leaves recordsExpected at 0.
                                    bool totFound = name.ToString().IndexOf("total", StringComparison.OrdinalIgnoreCase) >= 0;
                                    if (totFound && loopCount == 0)
                                    {
                                        long.TryParse(entry.Value.ToString(), out recordsExpected);
                                        SOLDERALogger.DEFAULT.InfoFormat("------> API returned {0:N0} records for {1}", recordsExpected, key);
                                    }
                                    // Each array property contributes rows, and each element
                                    // becomes a dictionary of its properties.
                                    if (entry.Value is JArray)
                                    {
                                        foreach (var jsonObject in entry.Value)
                                        {
                                            JToken jToken = jsonObject;

                                            Dictionary<string, object> keyValuePairs = jToken.ToObject<Dictionary<string, object>>();

                                            bool valid = IsRecordActive(ref keyValuePairs);
                                            if (valid)
                                            {
                                                // A single-URL table sends rows straight to
                                                // sourceData, while a multi-URL table stages them in
                                                // tempSourceData for merging.
                                                if (rList.Keys.Count == 1)
                                                {
                                                    sourceData.Add(keyValuePairs);
                                                    sourceData.Capacity.ToString();
                                                }
                                                else
                                                {
                                                    tempSourceData.Add(keyValuePairs);
                                                    tempSourceData.Capacity.ToString();
                                                }
                                            }
                                            else
                                            {
                                                skippedInactiveCount++;
                                            }

                                            // fetchCount includes inactive rows, so the next
                                            // offset moves past everything the server returned,
                                            // not only what was kept.
                                            fetchCount++;
                                        }

                                    }
                                }

                                if (skippedInactiveCount > 0)
                                {
                                    SOLDERALogger.DEFAULT.InfoFormat("------> Skipped {0} inactive records in table {1}.", skippedInactiveCount, key);
                                }

                            }
                            else
                            {
                                // Only consecutive failures count, because a non-null response
                                // resets errCount. The 61st null response in a row ends this URL
                                // after about 122 seconds of sleeping.
                                Thread.Sleep(2000); // wait a bit and try again.  60 tries and we give up.
                                errCount++;
                                if (errCount > 60)
                                {
                                    fullyFetched = true;
                                }
                            }

                            // Only multi-URL tables store the page. ToList copies the list, so
                            // clearing tempSourceData later leaves the stored page intact.
                            if (rList.Keys.Count != 1)
                            {
                                // Each page is keyed by the running query number.
                                tempSourceDataDict.Add(queryCount.ToString(), tempSourceData.ToList());
                            }

                            // Calculate percent of records actually fetched
                            long percentRead = (recordsExpected > 0) ? (100 * fetchCount / recordsExpected) : 0L;
                            // percentRead uses integer division: 2,500 of 10,000 gives 25, and
                            // with no total it logs 0.
                            SOLDERALogger.DEFAULT.InfoFormat("------> Fetch Count is {0:N0} / {1:N0} ({2}%)", fetchCount, recordsExpected, percentRead);
                            // A total of 0, or no total found, makes 0 >= 0 true, so such a URL
                            // stops after its first pass. With a total of 10,000 and fetchSize
                            // 1,000 it takes ten full pages.
                            if (fetchCount >= recordsExpected)
                            {
                                SOLDERALogger.DEFAULT.InfoFormat("------> Fetch Count at end of REST Results is {0:N0}", fetchCount);
                                fullyFetched = true;
                                if (fetchCount > recordsExpected)
                                {
                                    SOLDERALogger.DEFAULT.Warn("------> BigFix Inventory may have imported more data while Extractor was running.");
                                }
                            }

                            // Try to end if we're not making any progress on loading the data (or if it's taken too long).
                            if (fetchCount < recordsExpected)
                            {
                                // Stalls are judged only after the first page. While the count
                                // stays still, the loop sleeps 20 seconds and requests the same
                                // offset again, until progressTimeLimit has passed since the count
                                // last grew.
                                if (lastFetchCount == fetchCount && loopCount > 0)
                                {
                                    TimeSpan progressTime = DateTime.Now - lastFetchCountTime;
                                    if (progressTime >= progressTimeLimit)
                                    {
                                        SOLDERALogger.DEFAULT.InfoFormat("------> Fetch progress not continued for {0}, stop the rest progress.", progressTime);
                                        SOLDERALogger.DEFAULT.InfoFormat("------> Fetch Count at end of REST Results is {0:N0}", fetchCount);
                                        fullyFetched = true;
                                    }
                                    else
                                    {
                                        // wait for a while and check again.
                                        // we keep waiting for 20 seconds until progressTimeLimit (or progress is made).
                                        Thread.Sleep(20000);
                                    }
                                }
                                else
                                {
                                    // Any growth resets both the marker and its time, restarting
                                    // the stall window.
                                    lastFetchCount = fetchCount;
                                    lastFetchCountTime = DateTime.Now;
                                }
                            }


                            // For a single-resource table, sourceData was filled directly while
                            // reading. Otherwise it is rebuilt here from the stored page.
                            AddRowsToSourceData(ref rList, ref sourceData, ref tempSourceDataDict);

                            List<Object> objectList = new List<Object>(); //create an empty object list to write.

                            // Use the dictionary of data in tempSourceData to write the results to csvToWrite objectList. 
                            List<IDictionary<string, object>> passThroughDictList = new List<IDictionary<string, object>>();
                            // Maps sourceData into typed model objects for normal tables, or into
                            // dynamic rows for tables whose name contains Pass. entityDict
                            // supplies the column mapping, and clstrIDNameMap and vmList supply
                            // the lookups.
                            AddToObjectListAndPassThroughList(ref objectList,
                                ref passThroughDictList,
                                ref sourceData, key, ref entityDict,
                                ref clstrIDNameMap,vmList);
                            // Tables whose name lacks Pass are queued for writeCSV under the table
                            // name, which becomes the file name.
                            if (!(key.Contains("Pass"))) csvToWrite.Add(key, objectList);

                            {
                                // The header goes out with the first page that brings rows to
                                // write, even when earlier pages brought none.
                                var includeHeader = !headerWritten;
                                // The same includeHeader value serves both writers.
                                if (passThroughDictList.Count > 0) writePassThroughCSV(workPathExtract, writers, passThroughDictList, includeHeader);
                                if (csvToWrite.Count > 0) writeCSV(workPathExtract, writers, csvToWrite, includeHeader);
                                headerWritten |= passThroughDictList.Count > 0 || objectList.Count > 0;
                            }

                            // Clearing every buffer after writing keeps memory to about one page.
                            // tempSourceDataDict must be emptied so that the next page is the only
                            // entry AddRowsToSourceData reads.
                            passThroughDictList.Clear();
                            csvToWrite.Clear();
                            objectList.Clear();
                            sourceData.Clear();
                            tempSourceData.Clear();
                            tempSourceDataDict.Clear();

                            if ((loopCount % 10) == 0) // Every ten pages, log the memory usage.
                            {
                                LogProcessInfo();
                            }

                            // loopCount is incremented after the page, so the first page of each
                            // URL is page 0 for the countSwitch, total and stall checks.
                            loopCount++;
                            countForTable = fetchCount;

                        }
                    }
                    DateTime t2 = DateTime.Now;
                    // The time covers all URLs and pages of the table, including sleeps.
                    SOLDERALogger.DEFAULT.InfoFormat("Time to extract {0}: {1:N3} seconds", key, (t2 - t1).TotalSeconds);
                    LogProcessInfo();
                }
            }
            catch (Exception e)
            {
                // Any exception in the table loop ends the whole run, and tables after the failing
                // one are not extracted. Rows already written stay in their files.
                SOLDERALogger.DEFAULT.Error(e.Message, e);
                return false;
            }
            finally
            {
                // Runs on both success and failure, so every opened file is flushed and closed. A
                // failing Dispose is logged and the remaining writers are still disposed.
                foreach (string key in writers.Keys)
                {
                    try
                    {
                        writers[key].Dispose();
                    }
                    catch (Exception e)
                    {
                        SOLDERALogger.DEFAULT.Warn(e.Message, e);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Treats a row as expired only when it has a valid_to that DateTime.TryParse accepts and
        /// that is not later than the local current time. A missing or unparsable valid_to keeps
        /// the row. The dictionary is only read.
        /// </summary>
        private bool IsRecordActive(ref Dictionary<string, object> values)
        {
            bool valid = true;
            if (values.Keys.Contains("valid_to"))
            {
                string validToStr = values["valid_to"].ToString();
                DateTime validTo;
                if (DateTime.TryParse(validToStr, out validTo))
                {
                    valid = (validTo > DateTime.Now); // Indert only active records, discard if expired
                }
            }
            else
            {
                valid = true;
            }
            return valid;
        }

        /// <summary>
        /// Rebuilds sourceData for multi-URL tables and does nothing for single-URL tables. Rows
        /// are matched on the pair computer_id and discoverable_guid, and each row gains fields it
        /// lacks from the first row with the same pair. Every row is then added to sourceData,
        /// including rows without the pair.
        /// </summary>
        private void AddRowsToSourceData(ref Dictionary<string, List<MappedValue>> rList,
            ref List<Dictionary<string, object>> sourceData,
            ref Dictionary<string, List<Dictionary<string, object>>> tempSourceDataDict)
        {
            if (rList.Keys.Count != 1)
            {
                // The caller clears tempSourceDataDict after each page, so it holds only the
                // current page, and index 0 below is that page.
                List<List<Dictionary<string, object>>> multitempSourceData = new List<List<Dictionary<string, object>>>();
                List<Dictionary<string, object>> workData = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> remainingData = new List<Dictionary<string, object>>();

                foreach (var dict in tempSourceDataDict)
                {
                    multitempSourceData.Add(dict.Value);
                }

                // The list is the current page; it is also the list searched for matches.
                workData = multitempSourceData[0];

                // For each, loop through all the work items and see if it has 
                // all matching keys from the multi path split.  
                foreach (var item in workData)
                {
                    // Both keys must be present for a match; rows lacking either are logged and
                    // still passed on unchanged.
                    if (item.ContainsKey("computer_id") && 
                        item.ContainsKey("discoverable_guid")) 
                    {
                        // Find match
                        var computer_id = item["computer_id"];
                        var discoverable_guid = item["discoverable_guid"];

                        var key_dict = new Dictionary<string, object>();
                        key_dict.Add("computer_id", computer_id);
                        key_dict.Add("discoverable_guid", discoverable_guid);

                        // Returns the first row of workData whose keys and values both match, or
                        // null when there is none; the item then keeps only its own fields.
                        var match = SearchList(workData, key_dict);
                        // For example, if rows A and B share computer_id 7 and the same guid, and
                        // A comes first, B gains any fields A has that B lacks, while A matches
                        // itself and gains nothing. Values are compared with Object.Equals, so 7
                        // as a long and "7" as a string do not match.
                        foreach (var s in match ?? new Dictionary<string, object>())
                        {
                            // Existing fields of the item are never overwritten; only missing keys
                            // are added.
                            if (!(item.ContainsKey(s.Key)) &&
                                item.ContainsKey("computer_id") && item.ContainsKey("discoverable_guid"))
                            {
                                var item_cid = item["computer_id"];
                                var item_discovery_guid = item["discoverable_guid"];
                                if (match.ContainsKey("computer_id") && match.ContainsKey("discoverable_guid"))
                                {
                                    var match_cid = match["computer_id"];
                                    var match_dguid = match["discoverable_guid"];
                                    if (item_cid.Equals(match_cid) && item_discovery_guid.Equals(match_dguid))
                                    {
                                        item.Add(s.Key, s.Value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // if anything was missing, we would not find the matching items.  Don't
                        // have to validate the values array.
                        SOLDERALogger.DEFAULT.WarnFormat(
                            "Record does not contain computer_id and discoverable_guid. Key: {0}, Value: {1}. This item is skipped.",
                            item.ElementAt(0).Key,
                            item.ElementAt(0).Value);
                    }
                    // Rows are added in page order, so sourceData keeps the order of workData.
                    sourceData.Add(item);
                }

            }
        }

        /// <summary>
        /// Turns merged rows into output records. For table names containing Pass or pass, each row
        /// becomes an ExpandoObject keyed by Destination and collected in passThroughDictList. For
        /// other tables, ToConcrete fills the model type whose name equals the table name, ignoring
        /// case, and the result goes into objectList. Rows without a usable resource id are dropped
        /// and numbered in the log, with numbering restarting on each call.
        /// </summary>
        private void AddToObjectListAndPassThroughList(ref List<Object> objectList, ref List<IDictionary<string, object>> passThroughDictList,
            ref List<Dictionary<string, object>> sourceData, string table, ref Dictionary<string, string> entityMap, ref Dictionary<string, object> clstrIDNameMap,
            
            Dictionary<string, flattenJSONModel.GS_VIRTUAL_MACHINE> vmList)
        {

            // count numbers typed rows dropped for a null ResourceID, and count1 numbers
            // pass-through rows that lack both id columns.
            int count = 1;
            int count1 = 1;

            foreach (Dictionary<string, object> item in sourceData)
            {
                // finalDict is the same dictionary as the row, not a copy.
                Dictionary<string, object> finalDict = item;

                if (table.Contains("Pass") || table.Contains("pass")) // If the tablename contains pass, append rows to the list meant for writing to pass through tables
                {

                    IDictionary<string, object> expando = new ExpandoObject();

                    // entityMap maps Destination to source Key, so each entry reads the source
                    // field named by its value and writes a column named by its key.
                    foreach (KeyValuePair<string, string> ValMap in entityMap)
                    {
                        if (ValMap.Value != null)
                        {
                            object value;

                            finalDict.TryGetValue(ValMap.Value, out value);

                            // Each catalog_dimension entry adds only the first of DisplayName,
                            // Publisher and Version not yet present, taken from the parsed JSON,
                            // and ignores its own Destination. For example, three Destinations
                            // mapped to catalog_dimension yield DisplayName, Publisher and Version
                            // in enumeration order, and a fourth adds nothing.
                            if (ValMap.Value.Equals("catalog_dimension")) // create dislay name,version,publisher columns from catalog_dimension
                            {

                                // A missing catalog_dimension key leaves value null and adds none
                                // of these columns.
                                if (value != null && !String.IsNullOrEmpty(value.ToString()))
                                {

                                    // The field holds a JSON object as text; text that is not JSON
                                    // makes Parse throw.
                                    dynamic jo_ = Newtonsoft.Json.Linq.JObject.Parse(value.ToString());

                                    if (!expando.ContainsKey("DisplayName"))
                                    {
                                        string sotwareTiltleName = jo_.software_title_name;
                                        expando.Add("DisplayName", sotwareTiltleName);
                                    }
                                    else if (!expando.ContainsKey("Publisher"))
                                    {
                                        string publisherName = jo_.publisher_name;
                                        expando.Add("Publisher", publisherName);
                                    }
                                    else if (!expando.ContainsKey("Version"))
                                    {
                                        string versionName = jo_.version;
                                        expando.Add("Version", versionName);
                                    }
                                }

                            }
                            else // Non-JSON fields
                            {

                                // cluster_id adds a ClusterName column as well as its own
                                // Destination column below. An id missing from clstrIDNameMap
                                // gives a null name, and a null id gives "".
                                if (ValMap.Value.Equals("cluster_id"))
                                {
                                    if (value != null)
                                    {
                                        object clstrNameVal;

                                        clstrIDNameMap.TryGetValue(value.ToString(), out clstrNameVal);

                                        expando.Add("ClusterName", clstrNameVal);

                                    }
                                    else
                                    {
                                        string clstrNameNull = "";
                                        expando.Add("ClusterName", clstrNameNull);


                                    }
                                }


                                // is_charged and is_excluded become Yes for "1" and No for any
                                // other non-empty value; null or empty values pass through
                                // unchanged.
                                if (ValMap.Value.Equals("is_charged") && value != null && !String.IsNullOrEmpty(value.ToString()))
                                {
                                    if (value.ToString().Equals("1"))
                                    {
                                        value = "Yes";
                                    }
                                    else { value = "No"; }

                                }


                                if (ValMap.Value.Equals("is_excluded") && value != null && !String.IsNullOrEmpty(value.ToString()))
                                {
                                    if (value.ToString().Equals("1"))
                                    {
                                        value = "Yes";
                                    }
                                    else { value = "No"; }

                                }

                                // entityMap keys are distinct, so Add throws ArgumentException
                                // only when a Destination equals one of the generated columns
                                // ClusterName, DisplayName, Publisher or Version.
                                expando.Add(ValMap.Key, value);
                            }

                        }

                    }

                    object ResourceIDValue;
                    // The row is kept only when ResourceID, or failing that
                    // Key-MachineID:MachineID, exists and is non-empty. If ResourceID exists but
                    // is null or empty, the row is dropped without a log entry and the second
                    // column is not checked.
                    if (expando.TryGetValue("ResourceID", out ResourceIDValue) || expando.TryGetValue("Key-MachineID:MachineID", out ResourceIDValue))
                    {
                        if (ResourceIDValue != null && !String.IsNullOrEmpty(ResourceIDValue.ToString()))
                        {
                            passThroughDictList.Add(expando);
                        }
                    }
                    else
                    {
                        SOLDERALogger.DEFAULT.Info(string.Format("{0} record ignored while extraction for {1} as Resource ID is null ", count1.ToString(), table));
                        count1++;
                    }

                }
                // This test ignores case, so a table with Pass in its name in any casing yields no
                // typed rows.
                bool isPassThrough = table.IndexOf("Pass", StringComparison.OrdinalIgnoreCase) >= 0;
                if (!isPassThrough)
                {
                    // The candidate types are all types in the namespace of Model.System, and they
                    // are looked up again for each row.
                    var InScopeAssemblyTypes = GetTypesInNamespace(Assembly.GetExecutingAssembly(), typeof(SOLDERA.API.ILMT.Model.System).Namespace);
                    for (var i = 0; i < InScopeAssemblyTypes.Length; i++)
                    {

                        // A table named AddRemove1 is also mapped onto the AddRemove type. The
                        // first matching type wins, because every path below ends in break.
                        if (InScopeAssemblyTypes[i].Name.Equals(table, StringComparison.OrdinalIgnoreCase) ||
                            (InScopeAssemblyTypes[i].Name.Equals("AddRemove", StringComparison.OrdinalIgnoreCase) && table.Equals("AddRemove1", StringComparison.OrdinalIgnoreCase)))
                        {

                            // This is generic and works for all retrieved data 

                            Type t = InScopeAssemblyTypes[i];
                            // ToConcrete returns null when a value cannot be cast to its property
                            // type, and the row is then skipped at the null check below.
                            var entityForAPITable = ToConcrete(entityMap, finalDict, t);

                            if (entityForAPITable is Model.GS_COMPUTER_SYSTEM)
                            {
                                Model.GS_COMPUTER_SYSTEM cs = (Model.GS_COMPUTER_SYSTEM)entityForAPITable;
                                if (finalDict.ContainsKey("type"))
                                {
                                    // VIRTUAL is "1" only for a type value of exactly "virtual",
                                    // compared case-sensitively; a null type gives "0".
                                    cs.VIRTUAL = ((finalDict["type"] ?? "").ToString() == "virtual") ? "1" : "0";
                                }
                            }
                            if (entityForAPITable is Model.GS_VIRTUAL_MACHINE)
                            {
                                // vmList is filled by processFlattenedJSON from the pages of this
                                // table read so far. A key made of the p_d_ prefix and this
                                // ResourceID drops the row and is removed, so a later row with the
                                // same id is kept. A key made of the p_ prefix and this ResourceID
                                // fills PhysicalResourceID and PhysicalHostName.
                                Model.GS_VIRTUAL_MACHINE vm = (Model.GS_VIRTUAL_MACHINE)entityForAPITable;

                                // Use the Dictionary Lists to lookup the matching resourceid 
                                // Note: This approach depends on the ordering we pull machine data from 
                                // API.  ILMT has to have a table with the host_name / computer_id entries
                                // required to correctly map up the UUID.
                                if (vmList.ContainsKey("p_d_" + vm.ResourceID))
                                {
                                    // remove it...
                                    vmList.Remove("p_d_" + vm.ResourceID);

                                    // and skip...
                                    entityForAPITable = null;
                                }
                                else if (vmList.ContainsKey("p_" + vm.ResourceID))
                                {
                                    flattenJSONModel.GS_VIRTUAL_MACHINE t1 = vmList["p_" + vm.ResourceID];
                                    vm.PhysicalResourceID = t1.computer_id;
                                    vm.PhysicalHostName = t1.host_name;
                                }
                            }

                            if (entityForAPITable == null)
                            {
                                // Skip
                                break;
                            }

                            // ProductFileInfo rows are kept even without a ResourceID.
                            if (table.Contains("ProductFileInfo"))
                            {
                                objectList.Add(entityForAPITable);
                                break;
                            }
                            // GetPropValue throws NullReferenceException if the model type has no
                            // ResourceID property.
                            if (GetPropValue(entityForAPITable, "ResourceID") != null)
                            {
                                objectList.Add(entityForAPITable);
                                break;
                            }
                            else
                            {
                                SOLDERALogger.DEFAULT.InfoFormat("{0} record ignored while extraction for {1} data as Resource ID is null ", count, table);
                                count++;
                                break;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first dictionary that contains every key of searchPattern with a value equal
        /// under Object.Equals, or null if none does. An empty pattern matches the first entry.
        /// </summary>
        public Dictionary<string, object> SearchList(List<Dictionary<string, object>> testData, Dictionary<string, object> searchPattern)
        {
            return testData.FirstOrDefault(td => searchPattern.All(p => td.ContainsKey(p.Key) && Object.Equals(td[p.Key], p.Value)));
        }

        /// <summary>
        /// Matches the namespace exactly and ordinally, so types in nested namespaces are not
        /// included. Types with no namespace have a null Namespace and never match a non-null name.
        /// </summary>
        public Type[] GetTypesInNamespace(Assembly assembly, string nameSpace)
        {
            return
              assembly.GetTypes()
                      .Where(t => String.Equals(t.Namespace, nameSpace, StringComparison.Ordinal))
                      .ToArray();
        }

        /// <summary>
        /// Creates an instance of t through its parameterless constructor. It fills each public
        /// property whose name appears as a Destination in entityMap, using the mapped source key
        /// in finalDict. Properties with no mapping, or whose source key is absent from the row,
        /// keep their constructed values. Returns null if any value throws InvalidCastException;
        /// other conversion exceptions propagate.
        /// </summary>
        public static object ToConcrete(Dictionary<string, string> entityMap, Dictionary<string, object> finalDict, Type t)
        {

            // Create an instance of the "concrete" type
            var concrete = Activator.CreateInstance(t);

            // Get the properties

            var props = concrete.GetType().GetProperties();
            foreach (var prop in props)
            {
                if (prop != null)
                {
                    string sourceValue;
                    if (entityMap.TryGetValue(prop.Name, out sourceValue))
                    {
                        var dictLookup = sourceValue;
                        object tmp;
                        if (!finalDict.TryGetValue(dictLookup, out tmp))
                        {
                            // Skip if the Dictionary (tmp) does not have the information.
                            continue;
                        }
                        try
                        {
                            // convert things that should not be blank (e.g. int) into a default value if blank.
                            string tmpString = null;
                            if (tmp != null)
                            {
                                tmpString = tmp.ToString();
                                // A lone "-" after trimming becomes an empty string before
                                // conversion; for example, " - " becomes "".
                                if (tmpString.Trim() == "-")
                                {
                                    tmpString = "";
                                }
                                tmp = tmpString;
                            }

                            // For a nullable property the conversion targets the underlying type,
                            // so "5" for an int? property becomes 5 boxed as int.
                            Type tProp = Nullable.GetUnderlyingType(prop.PropertyType);

                            if (tProp == null) tProp = prop.PropertyType;
                            // Convert.ChangeType parses strings with the current culture, so
                            // number and date formats depend on the machine's settings.
                            object safe_value = (tmp == null) ? null : Convert.ChangeType(tmp, tProp);
                            prop.SetValue(concrete, safe_value, null);
                        }
                        catch (System.InvalidCastException)
                        {
                            return null;
                        }
                    }
                    if (prop.Equals("ResourceID"))
                    {
                        var resourceId = GetPropValue(concrete, "ResourceID");
                        if (resourceId == null)
                        {
                            // Reset...
                            concrete = null;
                            break;
                        }
                    }

                }
            }
            return concrete;
        }

        /// <summary>
        /// Reads a public instance property by name through reflection. It throws
        /// NullReferenceException if src is null or has no such property.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Fallback output folder: a fixed subfolder beside the executing assembly. It is created
        /// if missing, and CreateDirectory leaves an existing folder as it is.
        /// </summary>
        public static string GetOutputRootUri()
        {

            string binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string strDirPath = Directory.CreateDirectory(binDir + "\\" + "SOLDERA_").ToString();
            return strDirPath;
        }


        /// <summary>
        /// Writes one page of pass-through rows. The rows are first pivoted into column lists keyed
        /// by property name, then written back row by row by index. Every row is therefore expected
        /// to carry the same keys as the first. The file name depends only on whether any column
        /// name contains MachineID.
        /// </summary>
        public static void writePassThroughCSV(string workPathExtract, Dictionary<string, FTWriter> writers, List<IDictionary<string, object>> passThroughDict, bool bIncludeHeader)
        {
            var t1 = DateTime.Now;

            IDictionary<string, List<string>> GenericDict = new Dictionary<string, List<string>>();
            foreach (var item in passThroughDict)
            {
                // Null values become "", so each column list holds only strings.
                foreach (var prop in item)
                {
                    var value = "";
                    if (prop.Value != null)
                    {
                        value = prop.Value.ToString();
                    }
                    // Columns appear in the order their names are first seen. A key present in
                    // only some rows gives that column fewer values than there are rows.
                    if (!GenericDict.ContainsKey(prop.Key))
                    {
                        var propValList = new List<string>();
                        propValList.Add(value);
                        GenericDict.Add(prop.Key, propValList);
                    }
                    else
                    {
                        var propVal = new List<string>();
                        propVal = GenericDict[prop.Key];
                        propVal.Add(value);
                        GenericDict[prop.Key] = propVal;
                    }

                }
            }

            var t2 = DateTime.Now;

            // Get header line separately.  
            var generic_key_str = String.Join(",", GenericDict.Select(d => d.Key));

            bool flag = false;
            // For example, a header containing Key-MachineID:MachineID goes to
            // Pass-Through_MU_HOST.csv, and any other header goes to Pass-Through_A.csv. All
            // pass-through tables in the run share these two files.
            if (generic_key_str.Contains("MachineID"))
            {
                flag = true;
            }
            // An empty workPathExtract falls back to GetOutputRootUri, which is called again on
            // every page.
            string workPath = String.IsNullOrEmpty(workPathExtract) ? GetOutputRootUri() : workPathExtract;
            string passThroughPath = null;
            if (flag == true)
            {
                passThroughPath = workPath + "\\" + "Pass-Through_MU_HOST.csv";
            }
            else
            {
                passThroughPath = workPath + "\\" + "Pass-Through_A.csv";
            }

            // The file is created, replacing any earlier one, only on first use in this run; later
            // pages append through the cached writer.
            if (!writers.ContainsKey(passThroughPath))
            {
                StreamWriter fs = new System.IO.StreamWriter(passThroughPath, false, System.Text.Encoding.UTF8);
                FTFormatter tf = new FTFormatter();
                tf.Delimiter = ",";
                tf.TextQualifier = "\"";
                FTWriter ftWriter = new FTWriter(fs, tf);
                writers[passThroughPath] = ftWriter;

            }
            FTWriter localWriter = writers[passThroughPath];

            // The header comes from this page's column names. Later pages write no header, so they
            // need the same columns in the same order.
            if (bIncludeHeader)
            {
                // Column Header
                FTRow ftRow = new FTRow();
                Array.ForEach(GenericDict.Keys.ToArray(), prop => {
                    var fieldName = prop;
                    ftRow.Add(fieldName == null ? "" : fieldName.ToString());
                });
                localWriter.WriteRow(ftRow);
            }

            // Write each row. 

            var firstEntry = GenericDict.FirstOrDefault();
            // The row count is taken from the first column, and a shorter column throws
            // ArgumentOutOfRangeException once idx passes its length.
            var listLength = firstEntry.Value.Count;
            for (var idx = 0; idx < listLength; idx++)
            {
                FTRow ftRow = new FTRow();
                foreach (var k in GenericDict.Keys)
                {
                    var val = GenericDict[k][idx];
                    var s = val;
                    ftRow.Add(s == null ? "" : s.ToString());
                }
                localWriter.WriteRow(ftRow);
            }
            var t3 = DateTime.Now;

            GenericDict.Clear();

            var t4 = DateTime.Now;

            // listLength is the number of rows written on this page.
            SOLDERALogger.DEFAULT.InfoFormat("------> Wrote {0} records in {1:N0} ms to {2}",
                listLength,
                (t4 - t1).TotalMilliseconds,
                passThroughPath);
        }





        /// <summary>
        /// Writes one page of typed rows for the table named by csvToWrite's single entry, to that
        /// table name plus .csv under the work path. Headers and cells come from the objects'
        /// public properties by reflection, so the columns follow the model class.
        /// </summary>
        public static void writeCSV(string workPathExtract, Dictionary<string, FTWriter> writers, Dictionary<string, List<Object>> csvToWrite, bool bIncludeHeader)
        {
            var t1 = DateTime.Now;

            // Last picks the only entry the caller puts in. Its key is both the file name and the
            // lookup key below.
            var get_key = csvToWrite.Last();
            string fileName = get_key.Key;

            string workPath = String.IsNullOrEmpty(workPathExtract) ? GetOutputRootUri() : workPathExtract;
            string fullPath = workPath + "\\" + fileName + ".csv";

            // The writer is created before the empty check below, so a table with no rows still
            // gets an empty file.
            if (!writers.ContainsKey(fullPath))
            {
                StreamWriter fs = new System.IO.StreamWriter(fullPath, false, System.Text.Encoding.UTF8);
                FTFormatter tf = new FTFormatter();
                tf.Delimiter = ",";
                tf.TextQualifier = "\"";
                FTWriter ftWriter = new FTWriter(fs, tf);
                writers[fullPath] = ftWriter;

            }
            FTWriter localWriter = writers[fullPath];

            var attributes = new List<Object>(); // https://stackoverflow.com/questions/8788956/using-reflection-to-write-to-csv-c-sharp

            attributes = csvToWrite[fileName];

            // An empty page writes nothing, including no header; the caller's headerWritten flag
            // also stays false, so the header goes out with a later page.
            if (attributes.Count == 0)
            {
                SOLDERALogger.DEFAULT.Warn("------> No data to write, so this file will be skipped.");
                return;
            }

            try
            {
                // Only the first object's type sets the header, since all rows of one table share
                // one model type.
                if (bIncludeHeader) writeCSVHeader(localWriter, attributes);
            }
            catch (System.OutOfMemoryException e)
            {
                // On OutOfMemoryException the large object heap is compacted once and a collection
                // is forced. The header is then missing from the file, and row writing still
                // proceeds.
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                System.GC.Collect();
            }
            try
            {
                attributes.ForEach(obj => writeCSVRows(localWriter, obj));
            }
            catch (System.OutOfMemoryException e)
            {
                // After an OutOfMemoryException, the remaining rows of this page are not written;
                // the collection only frees memory for later pages.
                SOLDERALogger.DEFAULT.Info(string.Format("------> WriteCSV Garbage Collection {0}", fullPath));
                GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                System.GC.Collect();
            }

            // Logged after writing. The count is the page's row count, including any rows left
            // unwritten after an OutOfMemoryException.
            SOLDERALogger.DEFAULT.InfoFormat("------> Writing {0:N0} records to {1}.", attributes.Count, fullPath);

            var t2 = DateTime.Now;

            SOLDERALogger.DEFAULT.InfoFormat("------> Time to write CSV: {0:N0} ms", (t2 - t1).TotalMilliseconds);
        }


        /// <summary>
        /// Writes the public property names of the first item's runtime type as one row. items must
        /// be non-empty because First throws otherwise, and writeCSV ensures this by returning
        /// early on an empty page.
        /// </summary>
        public static void writeCSVHeader<T>(FTWriter ftWriter, IEnumerable<T> items)
        {
            // https://stackoverflow.com/questions/8788956/using-reflection-to-write-to-csv-c-sharp
            // First row is column names...


            var first = items.First();
            Type type = first.GetType();
            PropertyInfo[] props = type.GetProperties();
            FTRow ftRow = new FTRow();
            Array.ForEach(props, prop => {
                var fieldName = prop.Name;
                ftRow.Add(fieldName == null ? "" : fieldName.ToString());
            });
            ftWriter.WriteRow(ftRow);
        }



        /// <summary>
        /// Writes one row with each public property's value, null as "" and anything else through
        /// ToString, in the order GetProperties returns. The header uses the same call on the same
        /// type, so the columns line up.
        /// </summary>
        public static void writeCSVRows(FTWriter ftWriter, object obj)
        {
            Type type = obj.GetType();
            PropertyInfo[] props = type.GetProperties();
            FTRow ftRow = new FTRow();

            // http://stackoverflow.com/questions/8788956/using-reflection-to-write-to-csv-c-sharp
            Array.ForEach(props, prop => {
                var val = prop.GetValue(obj, null);
                ftRow.Add(val == null ? "" : val.ToString());
            });
            ftWriter.WriteRow(ftRow);
        }


    }
}
