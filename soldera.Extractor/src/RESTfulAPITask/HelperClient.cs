/*
 * Reads an XML mapping file, authenticates against a REST server, pulls JSON records and writes
 * them out as CSV files. TestILMTConnection parses the config through XMLConfigParser and returns
 * a token, either from a login POST or by checking a stored API key. ReadAndExecute takes the
 * parsed table map, the auth settings and that token, and fetches every resource of each table.
 * When a table has several resources it joins the rows on computer_id and discoverable_guid. It
 * then maps each row either into a runtime ExpandoObject, for tables whose name holds "Pass", or
 * into a same-named model class built by ToConcrete. The results go to writePassThroughCSV or
 * writeCSV, which write into a SOLDERA_ folder beside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using SOLDERALog;
using System.Collections;
using torsatra.Common.DTO.Jober;
using SOLDERA.Common.API;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torsatra.Common.DTO.Jober.DataSource;
using System.Dynamic;
using System.Reflection;
using torsatra.Common.DTO.Jober.Task;
using RestSharp.Deserializers;
using System.Net.NetworkInformation;

namespace soldera.Extractor.RESTfulAPITask
{
    public class HelperClient
    {
        /// <summary>
        /// Returns the token to use for extraction, or null when there is no config path, the auth
        /// type matches neither option, or the server's reply lacks the configured key text.
        /// </summary>
        public static String TestILMTConnection(String configFilePath, APITaskDTO apiTaskDTO)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.Info("Testing ILMT API Server Connection");
            String apiToken = null;
            if (configFilePath != null)
            {
                bool SearchableContains;
                // The source must be an XSFFileSource; any other type makes this cast throw
                // InvalidCastException to the caller.
                var Source = (XSFFileSource)apiTaskDTO.Source;
                if (string.IsNullOrEmpty(Source.ApiInUri))
                {
                    throw new Exception("API URL is not specified");
                }
                // Replies are used only as the raw strings that cli.Get returns, and are parsed
                // here with Newtonsoft.
                IDeserializer deserializer = null;
                HelperClient helperClient = new HelperClient();
                BaseClient cli = new BaseClient(deserializer, Source.ApiInUri);
                RestRequest request = new RestRequest();
                
                var config = helperClient.XMLConfigParser(configFilePath);
                var authSettings = config.auth;
                int timeOutValue = 0;
                // A missing or non-numeric TimeOut attribute leaves timeOutValue at 0, and that 0
                // is assigned to the client unchanged.
                int.TryParse(config.auth.clientTimeOut, out timeOutValue);
                cli.Timeout = timeOutValue;            

                // The check compares against the enum member's name with ordinal, case-sensitive
                // equality, so ApiInAuthType must be exactly "UserNamePassword" or "APIToken". Any
                // other value skips both branches and returns null.
                if (((XSFFileSource)apiTaskDTO.Source).ApiInAuthType == APIAuthTypeOptions.UserNamePassword.ToString())
                {
                    // In the login flow the configured Source attribute is the login resource, and
                    // the user name and password go in a JSON request body.
                    request.Resource = authSettings.authSource;
                    dynamic body = new JObject();
                    body.user = Source.ApiInUserName;
                    body.password = Source.ApiInPassword;
                    request.Method = Method.POST;
                    request.RequestFormat = DataFormat.Json;
                    request.AddHeader("Accept", "application/json");
                    request.Parameters.Clear();
                    request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
                    // A null reply leaves apiToken null.
                    var outputJSONStr = cli.Get(request);
                    if (outputJSONStr != null)
                    {

                        // The configured Key text is searched for anywhere in the raw reply,
                        // ignoring case, before any parsing. The token itself is always read from
                        // a "token" property. For example, Key "token" with reply {"token":"abc"}
                        // yields "abc", while a reply that contains the key text but has no token
                        // property yields null.
                        SearchableContains = outputJSONStr.IndexOf(authSettings.authKey, StringComparison.OrdinalIgnoreCase) >= 0;
                        if (SearchableContains)
                        {
                            dynamic Message = null;
                            Message = JObject.Parse(outputJSONStr);
                            if (Message != null)
                            {
                                apiToken = Message.token;
                            }
                        }
                    }
                }

                else if (((XSFFileSource)apiTaskDTO.Source).ApiInAuthType == APIAuthTypeOptions.APIToken.ToString())
                {
                    // With token auth, the stored key is the token itself. It replaces the {$}
                    // placeholder in the Source resource, so "x?token={$}" with key K becomes
                    // "x?token=K".
                    apiToken = ((XSFFileSource)apiTaskDTO.Source).ApiInKey;
                    request.Resource = authSettings.authSource.Replace("{$}", apiToken);
                    request.Method = Method.GET;
                    request.AddHeader("Accept", "application/json");
                    var result = cli.Get(request);
                    if (result != null)
                    {
                        // The key is returned only if the reply contains the configured Key text;
                        // a reply without that text, or a null reply, makes the result null.
                        SearchableContains = result.IndexOf(authSettings.authKey, StringComparison.OrdinalIgnoreCase) >= 0;
                        if (!SearchableContains) {
                            apiToken = null;
                        }
                    }
                    else {
                        apiToken = null;
                    }
                }

            }
            return apiToken;
        }

        /// <summary>
        /// Builds a Conf with three parts: passThrough text made from Custom elements, one Auth
        /// taken from the Authentication fields, and apiDict, which maps each Table name to its
        /// resources and their key/destination pairs.
        /// </summary>
        public Conf XMLConfigParser(String configFilePath)
        {
            Conf conf = new Conf();
            Auth authSettings = new Auth();
            try
            {
                XDocument configXDoc;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Prohibit makes any document that contains a DTD throw XmlException, which the
                // handler below catches. With no resolver set, no external resources are loaded.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                readerSettings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(configFilePath, readerSettings))
                {
                    configXDoc = XDocument.Load(reader);
                }
                // The shape is table Name → Source resource → list of Key/Destination pairs, in
                // the order the Field elements appear.
                Dictionary<String, Dictionary<String, List<MappedValue>>> apiDict = new Dictionary<String, Dictionary<String, List<MappedValue>>>();

                StringBuilder passThroughBuilder = new StringBuilder();
                passThroughBuilder.Append(configXDoc.Declaration);
                passThroughBuilder.AppendLine();
                passThroughBuilder.Append("<configuration ").Append(configXDoc.Root.FirstAttribute).Append(" ").Append(configXDoc.Root.LastAttribute).Append(" >");
                passThroughBuilder.AppendLine();
                passThroughBuilder.Append("<Tables>");

                // Every Custom element anywhere in the document is appended as full XML text.
                IEnumerable<XElement> TablesEnumerator = configXDoc.Descendants("Custom");
                foreach (XElement table in TablesEnumerator)
                {
                    passThroughBuilder.Append(table);
                }
                // Replace works on all the text built so far, so every "Custom" in element names,
                // attribute values or text becomes "Table".
                passThroughBuilder.Replace("Custom", "Table");
                conf.passThrough = passThroughBuilder;

                // All Field elements under all Authentication elements write into the same Auth
                // object, so the last one in document order wins. A Field that lacks Source, Key
                // or TimeOut throws NullReferenceException, which the XmlException handler does
                // not catch.
                foreach (var authDetail in configXDoc.Descendants("Authentication"))
                {
                    if (authDetail != null)
                    {
                        foreach (var fieldDetail in authDetail.Elements("Field"))
                        {
                            if (fieldDetail != null)
                            {
                                authSettings.authSource = fieldDetail.Attribute("Source").Value.ToString();
                                authSettings.authKey = fieldDetail.Attribute("Key").Value.ToString();
                                authSettings.clientTimeOut = fieldDetail.Attribute("TimeOut").Value.ToString();
                            }
                        }
                    }

                }
                conf.auth = authSettings;
                // This reads only the loaded document, not the renamed passThrough text, so Custom
                // elements never become apiDict entries.
                foreach (var table in configXDoc.Descendants("Table"))
                {
                    Token apiTokenDetails = new Token();
                    apiTokenDetails.Name = table.Element("Name").Value.ToString();
                    // A repeated table Name is skipped entirely, so the first Table with a given
                    // Name wins. A Table without a Name element throws NullReferenceException.
                    if (!apiDict.ContainsKey(apiTokenDetails.Name))
                    {
                        foreach (var field in table.Elements("Field"))
                        {
                            // Fields that share a Source are grouped into one list. For example,
                            // two Fields with Source "r1" and one with Source "r2" give r1 → [k1,
                            // k2] and r2 → [k3].
                            if (!apiTokenDetails.SourceMapValueDict.ContainsKey(field.Attribute("Source").Value.ToString()))
                            {
                                MappedValue mapValue = new MappedValue();
                                List<MappedValue> temp = new List<MappedValue>();
                                mapValue.Key = field.Attribute("Key").Value.ToString();
                                mapValue.Destination = field.Attribute("Destination").Value.ToString();
                                temp.Add(mapValue);
                                apiTokenDetails.SourceMapValueDict.Add(field.Attribute("Source").Value.ToString(), temp);
                            }
                            else
                            {
                                List<MappedValue> lstMapValue;
                                apiTokenDetails.SourceMapValueDict.TryGetValue(field.Attribute("Source").Value.ToString(), out lstMapValue);
                                MappedValue mapValue = new MappedValue();
                                mapValue.Key = field.Attribute("Key").Value.ToString();
                                mapValue.Destination = field.Attribute("Destination").Value.ToString();
                                lstMapValue.Add(mapValue);
                                apiTokenDetails.SourceMapValueDict[field.Attribute("Source").Value.ToString()] = lstMapValue;
                            }
                                
                        }
                        // A Table with no Field elements is still added, with an empty resource
                        // map.
                        apiDict.Add(apiTokenDetails.Name, apiTokenDetails.SourceMapValueDict);
                    }                    
                }
                conf.apiDict = apiDict;
            }
            catch (XmlException xmlEx)
            {
                // After an XmlException the Conf is returned anyway, and any part not yet assigned
                // keeps whatever the Conf constructor gave it.
                SOLDERALog.SOLDERALogger.DEFAULT.Error(xmlEx.Message);
            }
            return conf;
        }


        /// <summary>
        /// Builds a map from cluster id to cluster name by requesting a fixed clusters resource
        /// with the token substituted. Every array found at the top level of the reply is read as
        /// cluster rows.
        /// </summary>
        public Dictionary<String, Object> getClusterData(String token, BaseClient c)
        {
            Dictionary<String, Object> clusterData = new Dictionary<string, object>();
            String relativeURL = "api/sam/clusters?token={$}&columns[]=id&columns[]=name";
            relativeURL = relativeURL.Replace("{$}", token);
            RestRequest r = new RestRequest(relativeURL, Method.GET);
            String jsonStr = c.Get(r);
            if (jsonStr != null)
            {
                // The reply must be a JSON object; a top-level array makes Parse throw.
                IDictionary<String, JToken> Message = JObject.Parse(jsonStr);
                foreach (KeyValuePair<String, JToken> kvp in Message)
                {
                    var Key = kvp.Key;
                    // Any top-level key that contains "total" in any case is only logged as the
                    // count.
                    bool SearchableContains = Key.ToString().IndexOf("total", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (SearchableContains)
                    {
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("API Server returned {0} clusters", kvp.Value.ToString()));
                    }
                    if (kvp.Value is JArray)
                    {
                        foreach (var item in kvp.Value)
                        {
                            var res = item;
                            var kvpValueDict = res.ToObject<Dictionary<String, Object>>();
                            Object clusterID;
                            Object clusterName;
                            kvpValueDict.TryGetValue("id", out clusterID);
                            kvpValueDict.TryGetValue("name", out clusterName);
                            // A row without an id leaves clusterID null, so ToString throws.
                            // Duplicate ids keep the name from the last row.
                            clusterData[clusterID.ToString()] = clusterName;
                        }
                    }
                }

            }
            return clusterData;
        }

        /// <summary>
        /// Runs the extraction for every table in apiDict and writes the CSV files. It returns
        /// false after logging when any exception escapes, and true otherwise. Files already
        /// written for earlier tables stay on disk after a failure.
        /// </summary>
        public bool ReadAndExecute(Dictionary<String, Dictionary<String, List<MappedValue>>> apiDict, Auth aut, String baseURL, String token)
        {
            // Maps a table name to its model objects, for tables whose name lacks "Pass" in any
            // case.
            Dictionary<String, List<object>> outputCsv = new Dictionary<String, List<object>>();
            // This map stays empty unless some resource maps a ClusterID destination. Once it is
            // loaded, it carries over to later tables.
            Dictionary<String, Object> clusterData = new Dictionary<string, object>();
            IDeserializer deserializer = null;
            BaseClient cli = new BaseClient(deserializer, baseURL);
            int timeOutValue = 0;
            int.TryParse(aut.clientTimeOut, out timeOutValue);
            cli.Timeout = timeOutValue;
            try
            {
                foreach (String apiResource in apiDict.Keys)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Data Extraction started for {0}", apiResource));
                    Dictionary<String, List<MappedValue>> apiResourceMapping = new Dictionary<String, List<MappedValue>>();
                    apiResourceMapping = apiDict[apiResource];
                    // combinedData holds the rows that will be mapped for this table. cData holds
                    // one resource's rows, and combine holds a copy of each resource's rows keyed
                    // by the resource's 1-based position.
                    List<Dictionary<String, Object>> combinedData = new List<Dictionary<string, object>>();
                    List<Dictionary<String, Object>> cData = new List<Dictionary<string, object>>();
                    Dictionary<String, List<Dictionary<String, Object>>> combine = new Dictionary<string, List<Dictionary<String, Object>>>();
                    // Maps Destination → Key and gathers these across all of the table's
                    // resources. A Destination repeated in a later resource replaces the earlier
                    // Key, and the final map is what the mapping step uses for every row.
                    Dictionary<String, String> mapping = new Dictionary<String, String>();
                    int Count = 0;
                    foreach (String relativeUrl in apiResourceMapping.Keys)
                    {
                        Count++;
                        // combine stores a ToList copy of cData, so clearing cData here leaves the
                        // earlier entries intact.
                        cData.Clear();
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Resource used for extraction {0}", relativeUrl));
                        String actualUrl = null;
                        // An empty Source leaves actualUrl null, and the request is sent with no
                        // resource.
                        if (!String.IsNullOrEmpty(relativeUrl))
                        {
                            actualUrl = relativeUrl.Replace("{$}", token);
                        }
                        List<MappedValue> entityMappedValues = apiResourceMapping[relativeUrl];

                        foreach (var mapVal in entityMappedValues)
                        {
                            mapping[mapVal.Destination] = mapVal.Key;
                        }

                        String clusterId;
                        // A non-empty Key for the ClusterID destination triggers a cluster lookup.
                        // Because mapping keeps that entry, the lookup repeats for each later
                        // resource of the same table.
                        mapping.TryGetValue("ClusterID", out clusterId);
                        if (!string.IsNullOrEmpty(clusterId))
                        {
                            clusterData = getClusterData(token, cli);
                        }

                        RestRequest r = new RestRequest(actualUrl, Method.GET);
                        String jsonStr = cli.Get(r);
                        if (jsonStr != null)
                        {
                            // A reply that is not a JSON object makes Parse throw, and the whole
                            // run returns false.
                            IDictionary<String, JToken> Message = JObject.Parse(jsonStr);
                            foreach (KeyValuePair<String, JToken> kvp in Message)
                            {
                                var Key = kvp.Key;
                                bool SearchableContains = Key.ToString().IndexOf("total", StringComparison.OrdinalIgnoreCase) >= 0;
                                if (SearchableContains)
                                {
                                    SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("API Server returned {0} records for {1}", kvp.Value.ToString(), apiResource));
                                }
                                if (kvp.Value is JArray)
                                {
                                    foreach (var item in kvp.Value)
                                    {
                                        var res = item;
                                        var kvpValueDict = res.ToObject<Dictionary<String, Object>>();
                                        // With one resource per table, rows go straight into
                                        // combinedData. With several, they are staged per resource
                                        // for the join below.
                                        if (apiResourceMapping.Keys.Count == 1)
                                        {
                                            combinedData.Add(kvpValueDict);
                                        }
                                        else
                                        {
                                            cData.Add(kvpValueDict);
                                        }
                                    }

                                }
                            }                        
                        }
                        if (apiResourceMapping.Keys.Count != 1)
                        {
                            combine.Add(Count.ToString(), cData.ToList());
                        }
                    }

                    // Only the first two resources take part in the join. Rows of the first list
                    // are kept and enriched from the matching row of the second, and lists from
                    // any further resources are not read. A table with no fields has nothing in
                    // combine, so indexing [0] throws and the run returns false.
                    if (apiResourceMapping.Keys.Count != 1)
                    {
                        List<List<Dictionary<String, Object>>> dictCombine = new List<List<Dictionary<String, Object>>>();
                        List<Dictionary<String, Object>> getFirstList = new List<Dictionary<string, object>>();
                        List<Dictionary<String, Object>> getSecondList = new List<Dictionary<string, object>>();
                        foreach (KeyValuePair<String, List<Dictionary<String, Object>>> ite in combine)
                        {
                            dictCombine.Add(ite.Value);
                        }
                        getFirstList = dictCombine[0];
                        getSecondList = dictCombine[1];
                        foreach (Dictionary<String, Object> first in getFirstList)
                        {
                            // Every row of the first list needs both keys; a row that lacks one
                            // makes the indexer throw KeyNotFoundException.
                            Object machineID = first["computer_id"];
                            Object discoverableGuid = first["discoverable_guid"];
                            Dictionary<String, Object> searchPattern = new Dictionary<string, object>();
                            searchPattern.Add("computer_id", machineID);
                            searchPattern.Add("discoverable_guid", discoverableGuid);
                            // SearchList returns null when no record in the second list matches
                            // both keys; the record is then kept without merged fields.
                            Dictionary<String, Object> match = SearchList(getSecondList, searchPattern);
                            foreach (var result in match ?? new Dictionary<String, Object>())
                            {
                                // Only keys the first row lacks are copied, so existing values
                                // win. For example, first {computer_id:5, discoverable_guid:g,
                                // a:1} and match {computer_id:5, discoverable_guid:g, a:2, b:3}
                                // leave first with a:1 and add b:3.
                                if (!first.ContainsKey(result.Key))
                                {
                                    if (first.ContainsKey("computer_id") && first.ContainsKey("discoverable_guid"))
                                    {
                                        var firstMachineID = first["computer_id"];
                                        var firstdiscoverableGuid = first["discoverable_guid"];
                                        if (match.ContainsKey("computer_id") && match.ContainsKey("discoverable_guid"))
                                        {
                                            Object secondMachineID = match["computer_id"];
                                            Object secondDiscoverableGuid = match["discoverable_guid"];
                                            if ((firstMachineID.Equals(secondMachineID) && firstdiscoverableGuid.Equals(secondDiscoverableGuid)))
                                            {
                                                first.Add(result.Key, result.Value);
                                            }
                                        }
                                    }
                                }

                            }
                            // Rows of the first list are added whether or not they matched; rows
                            // found only in the second list are dropped.
                            combinedData.Add(first);
                        }
                    }

                    List<Object> writeFileObject = new List<object>();
                    List<IDictionary<String, Object>> writeFileObjectPassThrough = new List<IDictionary<string, object>>();
                    // These are 1-based counters used only in the log messages for skipped rows.
                    int count = 1;
                    int passCount = 1;
                    foreach (Dictionary<String, Object> source in combinedData)
                    {
                        var output = source;
                        // This branch uses a case-sensitive test for "Pass" or "pass", while the
                        // model branch below tests "Pass" ignoring case. A name such as "PASS"
                        // therefore enters neither branch.
                        if (apiResource.Contains("Pass") || apiResource.Contains("pass"))
                        {
                            // The ExpandoObject is used through IDictionary, so columns named at
                            // run time can be added by key.
                            IDictionary<String, Object> finalObject = new ExpandoObject();
                            foreach (var mapping_ in mapping)
                            {
                                if (mapping_.Value != null)
                                {
                                    Object valueOutput;
                                    output.TryGetValue(mapping_.Value, out valueOutput);
                                    // Each mapping entry whose Key is catalog_dimension fills the
                                    // next missing one of DisplayName, Publisher and Version from
                                    // the nested JSON, and its Destination is ignored. For
                                    // example, three such entries give all three columns, while
                                    // one entry gives only DisplayName.
                                    if (mapping_.Value.Equals("catalog_dimension"))
                                    {
                                        // A record without catalog_dimension adds none of
                                        // these fields.
                                        if (valueOutput != null && !string.IsNullOrEmpty(valueOutput.ToString()))
                                        {

                                            // The field must hold JSON object text; any other text
                                            // makes Parse throw and ends the run.
                                            dynamic acutalSoftwareData = JObject.Parse(valueOutput.ToString());
                                            if (!finalObject.ContainsKey("DisplayName"))
                                            {
                                                string softwareTitle = (string)acutalSoftwareData.software_title_name;
                                                finalObject.Add("DisplayName", softwareTitle);
                                            }
                                            else if (!finalObject.ContainsKey("Publisher"))
                                            {
                                                string publisherName = (string)acutalSoftwareData.publisher_name;
                                                finalObject.Add("Publisher", publisherName);
                                            }
                                            else if (!finalObject.ContainsKey("Version"))
                                            {
                                                string versionName = (string)acutalSoftwareData.version;
                                                finalObject.Add("Version", versionName);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The cluster id is looked up in clusterData, and an
                                        // unknown id stores null as ClusterName. A null id stores
                                        // an empty ClusterName, and an empty id adds none. The raw
                                        // id is still added below under its own Destination.
                                        if (mapping_.Value.Equals("cluster_id"))
                                        {
                                            if (valueOutput != null)
                                            {
                                                if (!string.IsNullOrEmpty(valueOutput.ToString()))
                                                {
                                                    Object clusterName;
                                                    clusterData.TryGetValue(valueOutput.ToString(), out clusterName);
                                                    finalObject.Add("ClusterName", clusterName);
                                                }
                                            }

                                            else
                                            {
                                                string valueOutputSTr = "";
                                                finalObject.Add("ClusterName", valueOutputSTr);
                                            }

                                        }
                                        // For is_charged and is_excluded, "1" becomes "Yes" and
                                        // any other non-empty value, such as 0, becomes "No". Null
                                        // and empty values pass through unchanged.
                                        if (mapping_.Value.Equals("is_charged") && valueOutput != null){
                                            if (!string.IsNullOrEmpty(valueOutput.ToString())){
                                                if (valueOutput.ToString().Equals("1")){
                                                    valueOutput = "Yes";
                                                }
                                                else{
                                                    valueOutput = "No";
                                                }

                                            }
                                        }

                                        if (mapping_.Value.Equals("is_excluded") && valueOutput != null){
                                            if (!string.IsNullOrEmpty(valueOutput.ToString()))
                                            {
                                                if (valueOutput.ToString().Equals("1"))
                                                {
                                                    valueOutput = "Yes";
                                                }
                                                else
                                                {
                                                    valueOutput = "No";
                                                }

                                            }
                                        }


                                        // Add throws on a key that is already present, for example
                                        // a Destination named ClusterName next to a cluster_id
                                        // entry. The throw ends the run with false.
                                        finalObject.Add(mapping_.Key, valueOutput);
                                        
                                    }
                                }
                            }

                            Object resourceItemID;
                            // When ResourceID is present it decides on its own. A row is kept only
                            // if that value, or else Key-MachineID:MachineID, is non-empty. Rows
                            // with neither key are logged, while rows with a key but an empty
                            // value are dropped without a log.
                            if (finalObject.TryGetValue("ResourceID", out resourceItemID) || finalObject.TryGetValue("Key-MachineID:MachineID", out resourceItemID))
                            {
                                if (resourceItemID != null)
                                {
                                    if (!String.IsNullOrEmpty(resourceItemID.ToString()))
                                    {
                                        writeFileObjectPassThrough.Add(finalObject);
                                    }
                                }
                            }
                            else {
                                SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("{0} record ignored while extraction for {1} as Resource ID is null ", passCount, apiResource));
                                passCount++;
                            }
                        }

                        bool SearchableContains = apiResource.IndexOf("Pass", StringComparison.OrdinalIgnoreCase) >= 0;

                        if (!SearchableContains)
                        {
                            // The type list is rebuilt for every row. A row is mapped only if a
                            // Model-namespace class whose simple name equals the table name
                            // exactly exists; otherwise the row is dropped without a log.
                            Type[] types = GetTypesInNamespace(Assembly.GetExecutingAssembly(), "soldera.Extractor.RESTfulAPITask.Model");
                            for (int i = 0; i < types.Length; i++)
                            {
                                if (types[i].Name.Equals(apiResource))
                                {
                                    Type t = types[i];
                                    // A null result means a value failed to convert, and the row
                                    // is dropped without a log.
                                    var obj = ToConcrete(mapping, output, t);
                                    if (obj == null)
                                    {
                                        break;
                                    }
                                    // GetPropValue throws if the model class has no ResourceID
                                    // property.
                                    if (GetPropValue(obj, "ResourceID") != null)
                                    {
                                        writeFileObject.Add(obj);
                                        break;
                                    }
                                    else {
                                        SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("{0} record ignored while extraction for {1} data as Resource ID is null ", count, apiResource));
                                        count++;
                                    }
                                    break;

                                }
                            }

                        }
                    }

                    // Case-insensitive, as above. outputCsv builds up across tables, so each pass
                    // rewrites the CSV files of every earlier table.
                    if (apiResource.IndexOf("Pass", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // A model table is added even when it has no kept rows. writeCSVHeader
                        // then calls First on an empty list, which throws and ends the run with
                        // false.
                        outputCsv.Add(apiResource, writeFileObject);
                    }
                    if (writeFileObjectPassThrough.Count > 0)
                    {
                        // Each pass-through table overwrites the file of any earlier pass-through
                        // table that chose the same file name.
                        writePassThroughCSV(writeFileObjectPassThrough);
                    }
                    if (outputCsv.Count > 0) {
                        writeCSV(outputCsv);
                    }
                }
            }
            catch (Exception Ex)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(Ex.Message, Ex);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Scans the list linearly on each call, so the join above compares first-list size times
        /// second-list size rows at most.
        /// </summary>
        public Dictionary<String, Object> SearchList(List<Dictionary<String, Object>> testData, Dictionary<String, Object> searchPattern)
        {
            // A record matches when it has all of the pattern's keys with equal values; the
            // caller checks the values again before merging.
            var match = testData.FirstOrDefault(first => searchPattern.All(result => first.ContainsKey(result.Key) && Object.Equals(first[result.Key], result.Value)));
            return match;
        }

        /// <summary>
        /// The namespace must match exactly and case-sensitively; types in nested namespaces are
        /// left out.
        /// </summary>
        public Type[] GetTypesInNamespace(Assembly assembly, string nameSpace)
        {
            return assembly.GetTypes().Where(t => String.Equals(t.Namespace, nameSpace, StringComparison.Ordinal)).ToArray();
        }
        /// <summary>
        /// Creates t through its parameterless constructor and sets each public property whose name
        /// is a Destination in entityMap. The value comes from the record under that Key, and
        /// properties with no mapping keep their defaults. Returns null when a conversion raises
        /// InvalidCastException.
        /// </summary>
        public static object ToConcrete(Dictionary<String, String> entityMap, Dictionary<String, Object> finalDict, Type t)
        {
            var o = Activator.CreateInstance(t);
            var properties = o.GetType().GetProperties();
            foreach (PropertyInfo pair in properties)
            {
                if (pair != null)
                {
                    String Key;
                    if (entityMap.TryGetValue(pair.Name, out Key))
                    {

                        var key = Key;
                        Object value = null;
                        bool Exist = finalDict.TryGetValue(key, out value);
                        if (!Exist)
                        {
                            // A mapped property missing from the record is skipped and keeps its
                            // default.
                            continue;
                        }
                        try
                        {
                            String strValue = null;
                            if (value != null)
                            {
                                // Each non-null value becomes a string with hyphens turned into
                                // spaces, so "ab-cd" is stored as "ab cd".
                                strValue = value.ToString().Replace('-', ' ');
                                value = strValue;
                            }
                            // For nullable properties the conversion targets the underlying type,
                            // so a value for an int? property is converted to int.
                            var isBoul = Nullable.GetUnderlyingType(pair.PropertyType) ?? pair.PropertyType;
                            var safeValue = (value == null) ? null : Convert.ChangeType(value, isBoul);
                            pair.SetValue(o, safeValue, null);
                        }
                        catch (System.InvalidCastException)
                        {
                            return null;
                        }
                    }
                    if (pair.Equals("ResourceID"))
                    {
                        Object resID = GetPropValue(o, "ResourceID");
                        if (resID == null)
                        {
                            o = null;
                            break;
                        }
                    }
                }

            }
            return o;
        }

        /// <summary>
        /// Throws NullReferenceException when the object has no public property with that name.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Creates the SOLDERA_ folder beside the running assembly, or reuses it if it already
        /// exists. The returned path uses backslash separators.
        /// </summary>
        public static String GetOutputRootUri()
        {
            String path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var Soldera = Directory.CreateDirectory(path + "\\SOLDERA_").ToString();
            return Soldera;
        }

        /// <summary>
        /// Turns the rows into columns keyed by field name, and each row adds one value to each of
        /// its keys. DisplayName, ProductName and Publisher values are wrapped in quotes, and null
        /// values become empty strings.
        /// </summary>
        public static void writePassThroughCSV(List<IDictionary<String, Object>> passThroughDict)
        {
            IDictionary<String, List<String>> csvGroup = new Dictionary<String, List<String>>();
            foreach (IDictionary<String, Object> dict in passThroughDict)
            {
                foreach (KeyValuePair<string, Object> pair in dict)
                {
                    List<String> value = new List<String>();
                    if (!csvGroup.ContainsKey(pair.Key))
                    {
                        string val = "";
                        if (pair.Value != null)
                        {
                            if (pair.Key.Equals("DisplayName") || pair.Key.Equals("ProductName") || pair.Key.Equals("Publisher"))
                            {
                                val = pair.Value.ToString();
                                val = "\"" + val + "\"";
                            }
                            else {
                                val = pair.Value.ToString();
                            }
                        }
                        value.Add(val);
                        csvGroup.Add(pair.Key, value);
                    }
                    else
                    {
                        List<String> valueList = new List<String>();
                        valueList = csvGroup[pair.Key];
                        string val = "";
                        if (pair.Value != null)
                        {
                            if (pair.Key.Equals("DisplayName") || pair.Key.Equals("ProductName") || pair.Key.Equals("Publisher"))
                            {
                                val = pair.Value.ToString();
                                val = "\"" + val + "\"";
                            }
                            else
                            {
                                val = pair.Value.ToString();
                            }
                        }
                        valueList.Add(val);
                        csvGroup[pair.Key] = valueList;
                    }
                }
            }

            {
                StringBuilder builder = new StringBuilder();

                // The header is tested by substring, so a column such as Key-MachineID:MachineID
                // selects the MU_HOST file name. Either file is overwritten on each call.
                int MachineIDNameExists = 0;

                string header = string.Join(",", csvGroup.Select(d => d.Key));

                if ( header.Contains("MachineID")){
                    MachineIDNameExists = 1;
                }
                builder.Append(header + Environment.NewLine);
                {
                    KeyValuePair<String, List<String>> something = new KeyValuePair<String, List<string>>();
                    something = csvGroup.FirstOrDefault();
                    {
                        List<String> getFirstKeyValue = something.Value;
                        {
                            // The number of output lines equals the length of the first column.
                            // Shorter columns give empty cells: rows {A:1,B:2} and {A:3} give the
                            // lines "1,2" and "3,".
                            int count = getFirstKeyValue.Count;
                            for (int i = 0; i < count; i++)
                            {
                                // Skip(i).Take(1) takes each column's i-th value, or nothing when
                                // that column is shorter.
                                var envVariable = string.Join(",", csvGroup.Select(d => string.Join(",", d.Value.Skip(i).Take(1))));
                                builder.Append(envVariable);
                                // No newline follows the last row.
                                if (i < (count - 1))
                                {
                                    builder.Append(Environment.NewLine);
                                }
                            }
                            String baseURI = GetOutputRootUri();
                            String csvFilePath = null;
                            if (MachineIDNameExists == 1)
                            {
                                csvFilePath = baseURI + "\\Pass-Through_MU_HOST.csv";
                            }
                            else {
                                csvFilePath = baseURI + "\\Pass-Through_A.csv";
                            }

                            File.WriteAllText(csvFilePath, builder.ToString());
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes one file per table, named after the table. It has one header line from the first
        /// object's properties, then one line per object, each ending in a newline.
        /// </summary>
        public static void writeCSV(Dictionary<String, List<Object>> csvToWrite)
        {
            foreach (string fileName in csvToWrite.Keys)
            {
                string baseURI = GetOutputRootUri();
                String csvFilePath = baseURI + "\\" + fileName + ".csv";
                List<Object> objectList = new List<Object>();
                objectList = csvToWrite[fileName];
                StringBuilder builder = new StringBuilder();
                string output = writeCSVHeader(objectList);
                output += Environment.NewLine;
                builder.Append(output);
                objectList.ForEach(obj =>
                {
                    output = writeCSVRows(obj);
                    builder.Append(output);
                    output = Environment.NewLine;
                    builder.Append(output);
                });
                File.WriteAllText(csvFilePath, builder.ToString());
            }

        }


        /// <summary>
        /// Property names come from the first item's runtime type and are joined by commas. First
        /// throws on an empty sequence.
        /// </summary>
        public static String writeCSVHeader<T>(IEnumerable<T> items)
        {
            var itemType = items.First();
            Type objType = itemType.GetType();

            PropertyInfo[] properties = objType.GetProperties();
            var result = string.Empty;

            Array.ForEach(properties, prop => result += prop.Name + ",");

            // A type with no public properties yields an empty header.
            if (string.IsNullOrEmpty(result))
                return result;

            return (result.Substring(0, result.Length - 1));
        }

        /// <summary>
        /// Renders the object's public property values in the order GetProperties returns them.
        /// String properties are quoted, and a null string becomes an empty pair of quotes; other
        /// null values become empty cells.
        /// </summary>
        public static String writeCSVRows(object obj)
        {
            Type objType = obj.GetType();
            PropertyInfo[] properties = objType.GetProperties();
            var result = string.Empty;

            Array.ForEach(properties, prop =>
            {
                var value = prop.GetValue(obj, null);
                var type = prop.PropertyType.FullName;
                if (type == "System.String")
                {
                    value = "\"" + value + "\"";
                }
                result += value + ",";
            }); 

            if (string.IsNullOrEmpty(result))
                return result;

            // The trailing comma is removed; for example, values 1 and "x" give 1,"x".
            return (result.Substring(0, result.Length - 1));
        }
    }

}
