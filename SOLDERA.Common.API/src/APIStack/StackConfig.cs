/*
 * Turns a configuration XML document that holds several Connection elements into one stand-alone
 * configuration per connection, then builds API task objects for the enabled ones. LoadXml groups
 * the connections and hands them to ParseStackConfig, which checks that every query and Table
 * element names a known connection, marks one connection primary and lets GetDataSourceList split
 * the document. When the direct parse fails with anything other than a ConfigParseException,
 * LoadXml retries on a nested StackConfig element and finally with XmlSerializer. LoadAPITasks
 * then picks a business object per enabled data source, from NinjectModuleCfg.config or the
 * built-in database handler, and pairs it with a new APITaskDTO.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using torsatra.Common.Model;

namespace SOLDERA.Common.API.APIStack
{
    /// <summary>
    /// 多个Connection节点的配置集合
    /// </summary>
    [Serializable]
    public class StackConfig
    {
        /// <summary>
        /// One entry per Connection element, each with its own configuration document; filled by
        /// GetDataSourceList or by XmlSerializer in the fallback path.
        /// </summary>
        public List<DataSourceConfig> DataSourceList { get; set; }

        #region static methods
        /// <summary>
        /// 从xml字符串加载StackConfig
        /// parameter的配置文件需要根节点configuration 包含至少两个Connection节点，每个Connection节点下的表对应的查询语句节点归该Connection所有.
        /// 所有的Connection节点的Name值不能重复
        /// 所有的后代查询语句节点需标记Connection属性，其Connection值与某个Connection节点的Name值匹配
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="exceptConvertFromNonStacking">parse from non-stacking document will except</param>
        /// <returns></returns>
        public static StackConfig LoadXml(string xml, bool exceptConvertFromNonStacking)
        {
            // Loaded outside the try, so text that is not well-formed XML throws straight to the
            // caller without any fallback.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            try
            {
                if (doc.Name == "StackConfig")
                {
                    throw new Exception("not parsing from StackConfig");
                }

                XmlElement root = (XmlElement)doc.SelectSingleNode("configuration");
                // A configuration root that holds a StackConfig child is sent to the catch below,
                // which reloads that child instead of splitting the connections here.
                if (root.SelectSingleNode("StackConfig") != null)
                {
                    throw new Exception("not parsing from StackConfig");
                }


                Dictionary<string, XmlElement> connections;
                try
                {
                    // Connections are grouped by upper-cased Name, with a missing Name grouped
                    // under the empty key, so names differing only in case, such as Main and MAIN,
                    // count as duplicates and every dictionary key is upper-case.
                    var en = from i in root.SelectNodes("Connection").Cast<XmlElement>() group i by ((BussinessHelper.Default.GetAttributeValue(i, "Name") ?? "").ToUpper());
                    var dups = en.Where(i => i.Count() > 1).ToArray();
                    if (dups.Count() > 0)
                    {
                        throw new Exception("Following connections have same Name value：\r\n" + string.Join("\r\n", dups.First().Select(i => XElement.Parse(i.OuterXml))));
                    }
                    connections = en.ToDictionary(i => i.Key, i => i.Single());
                }
                catch (Exception ex)
                {
                    // Any failure while reading connections, duplicates included, is wrapped as
                    // ConfigParseException so it skips the fallbacks and reaches the caller.
                    throw new ConfigParseException("parse connections falied", ex);
                }
                // With the flag off, a document with zero or one connection still goes on to
                // ParseStackConfig; zero connections then fail when the primary is chosen.
                if (connections.Count < 2)
                {
                    if (exceptConvertFromNonStacking)
                    {
                        throw new Exception("this document does not contains 2 or more connections for stack converting");
                    }
                }
                try
                {
                    return ParseStackConfig(root, connections);
                }
                catch (Exception e)
                {
                    throw new ConfigParseException("parse config body falied", e);
                }
            }
            catch (ConfigParseException)
            {
                // Errors already wrapped as ConfigParseException are rethrown unchanged, so only
                // other failures reach the fallback loading below.
                throw;
            }
            catch (Exception e)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Debug("Load StackConfig from xml falied, will try load from StackConfig node under configuration.\r\n" + xml, e);
                
                try
                {
                    // Reloads only the nested configuration/StackConfig element; in that inner
                    // call the document root is StackConfig, so its configuration lookups fail and
                    // it ends in the XmlSerializer branch for that element.
                    return LoadXml(doc.SelectSingleNode("configuration").SelectSingleNode("StackConfig").OuterXml, exceptConvertFromNonStacking);
                }
                catch (Exception ex)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("Load StackConfig from xml falied, will try load with XmlSerializer.\r\n" + xml, ex);
                    
                    // Last resort when the nested element is absent or also fails: the whole
                    // original xml is deserialized as a serialized StackConfig, and its errors
                    // propagate to the caller.
                    System.Xml.Serialization.XmlSerializer formatter = new System.Xml.Serialization.XmlSerializer(typeof(StackConfig));
                    var conf = (StackConfig)formatter.Deserialize(new StringReader(xml));
                    return conf;
                }
            }
        }

        /// <summary>
        /// Validates the body of the configuration root against the parsed connections; LoadXml
        /// wraps every exception raised here as ConfigParseException.
        /// </summary>
        private static StackConfig ParseStackConfig(XmlElement root, Dictionary<string, XmlElement> connections)
        {
            //所有的Connection节点的Name值不能为空
            var emptyNameConns = from i in connections where string.IsNullOrEmpty(i.Key) select i.Value;
            if (emptyNameConns.Any())
            {
                throw new Exception("Following connections does not have Name value：\r\n" + string.Join("\r\n", emptyNameConns.Select(i => XElement.Parse(i.OuterXml))));
            }

            // Every direct child element other than the Connection elements and the Tables element
            // counts as a query node owned by the connection named in its Connection attribute.
            // The root must have a Tables element, since the Table lookup below reads from it.
            var childComps = root.ChildNodes.OfType<XmlElement>().Except(connections.Values).Except(new XmlElement[] { (XmlElement)root.SelectSingleNode("Tables") });

            //所有的后代查询语句节点需标记Connection属性
            var compsByConn = from i in childComps group i by (BussinessHelper.Default.GetAttributeValue(i, "Connection") ?? "") into gp select gp;

            // Unlike connection keys, these keys keep their original case, which is why the
            // matching below ignores case.
            var comps = compsByConn.ToDictionary(i => i.Key, i => i.ToArray());

            var tables = from i in root.SelectSingleNode("Tables").SelectNodes("Table").Cast<XmlElement>() group i by (BussinessHelper.Default.GetAttributeValue(i, "Connection") ?? "") into gp select gp;

            var tablesByDB = tables.ToDictionary(i => i.Key, i => i.ToArray());

            var en2 = from i in comps.Concat(tablesByDB) where string.IsNullOrEmpty(i.Key) select i.Value;
            // Query nodes and Table elements without a Connection attribute all collect under the
            // empty key and are reported together.
            if (en2.Any())
            {
                throw new Exception("Following nodes does not have Connection value：\r\n" + string.Join("\r\n", en2.SelectMany(i => i).Select(i => XElement.Parse(i.OuterXml))));
            }
            //所有的后代查询语句节点Connection值应与某个Connection节点的Name值匹配
            var invalids = comps.Concat(tablesByDB).Select(i => i.Key).Where(i => !connections.Keys.Any(ii => i.Equals(ii, StringComparison.InvariantCultureIgnoreCase))).ToArray();
            // A node with Connection="main" passes because it matches the key MAIN ignoring case;
            // any value naming no connection is listed in the error.
            if (invalids.Any())
            {
                throw new Exception("Following connection value is not according to any Connection nodes：\r\n" + string.Join("\r\n", invalids));
            }

            //找到isPrimary属性为1的Connection节点，如果没有，则将Name为Main的Connection节点设置为主Connection，如果也没有，则将第一个Connection节点设置为主Connection
            StackConfig rlt = new StackConfig();

            // SingleOrDefault throws when more than one connection has IsPrimary="1", which
            // surfaces as a ConfigParseException.
            XmlElement pConn = connections.Keys.Select(i => connections[i]).Where(i => BussinessHelper.Default.GetAttributeValue(i, "IsPrimary") == "1").SingleOrDefault();
            if (pConn == null)
            {
                // Without an explicit primary, the connection named Main in any case is chosen,
                // otherwise the first value the dictionary yields.
                pConn = (connections.Values.Where(i => (BussinessHelper.Default.GetAttributeValue(i, "Name") ?? "").ToUpper() == "MAIN").SingleOrDefault() ?? connections.Values.First());
            }

            // Written onto the original Connection element, so GetDataSourceList recognizes the
            // primary and the deep copy placed in its document carries IsPrimary="1".
            pConn.SetAttribute("IsPrimary", "1");
            rlt.DataSourceList = GetDataSourceList(root, connections, comps, tablesByDB);
            return rlt;
        }

        /// <summary>
        /// Builds one DataSourceConfig per connection, each in its own XmlDocument, from the
        /// connection element plus the query nodes and Table elements whose Connection attribute
        /// matches its name ignoring case.
        /// </summary>
        private static List<DataSourceConfig> GetDataSourceList(XmlElement root, Dictionary<string, XmlElement> connections, Dictionary<string, XmlElement[]> components, Dictionary<string, XmlElement[]> tables)
        {
            if (connections.Values.Where(i => BussinessHelper.Default.GetAttributeValue(i, "IsPrimary") == "1") == null)
            {
                throw new Exception("primary connection is not found, result as the root configuration element is not associated to the connection, which is required to be inserted at root of the queries.txt when merge.");
            }

            return connections.Keys.Select(connKey =>
            {
                var conn = connections[connKey];
                var dataSource = new DataSourceConfig();

                XmlDocument doc = new XmlDocument();

                if (BussinessHelper.Default.GetAttributeValue(conn, "IsPrimary") == "1")
                {
                    dataSource.IsPrimary = "1";
                    // Only the primary keeps the original root: ImportNode with deep false copies
                    // the root element and its attributes but none of its children, which are
                    // added per connection below.
                    doc.AppendChild(doc.ImportNode(root, false));
                }
                else
                {
                    // Other connections get a bare configuration root without the original root
                    // attributes.
                    doc.AppendChild(doc.CreateElement("configuration"));
                }

                // A missing or empty IsEnabled attribute means enabled, so only an explicit value
                // other than 1 keeps LoadAPITasks from using this source.
                dataSource.IsEnabled = string.IsNullOrEmpty(BussinessHelper.Default.GetAttributeValue(conn, "IsEnabled")) ? "1" : BussinessHelper.Default.GetAttributeValue(conn, "IsEnabled");
                
                dataSource.Configuration = (XmlElement)doc.SelectSingleNode("configuration");
                dataSource.Configuration.AppendChild(doc.ImportNode(conn, true));

                // Throws if two query groups have Connection values differing only in case, such
                // as Main and main; null means the connection owns no query nodes.
                var compKey = components.Keys.Where(i => i.Equals(connKey, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
                
                if (compKey != null)
                {
                    var c = dataSource.Configuration;

                    foreach (var i in components[compKey])
                    {
                        c.AppendChild(doc.ImportNode(i, true));
                    }
                }

                var tableKey = tables.Keys.Where(i => i.Equals(connKey, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();

                if(tableKey != null)
                {
                    // Matching Table elements are regrouped under a new Tables element; a
                    // connection with no Table elements gets no Tables element at all.
                    var n = dataSource.Configuration.AppendChild(doc.CreateElement("Tables"));

                    foreach (var i in tables[tableKey])
                    {
                        n.AppendChild(doc.ImportNode(i, true));
                    }
                }

                //connection 必须至少有一个查询语句节点
                if (tables.Count<= 0)
                {
                    throw new Exception("Following connection is not according to any Table nodes：\r\n" + string.Join("\r\n", new XmlElement[] { conn }.Select(i => XElement.Parse(i.OuterXml))));
                }

                return dataSource;
            }).ToList();
        }

        /// <summary>
        /// NinjectModuleCfg.config is read from the directory of this assembly, so that file must
        /// exist there even when every type resolves to the built-in database handler.
        /// </summary>
        public static Dictionary<APITaskDTO,IAPITaskBussiness> LoadAPITasks(StackConfig config)
        {
            Dictionary<APITaskDTO, IAPITaskBussiness> rlt = new Dictionary<APITaskDTO, IAPITaskBussiness>();

            string root = new FileInfo(typeof(StackConfig).Assembly.Location).Directory.FullName;
            XmlDocument docNinjectModuleCfg = new XmlDocument();
            docNinjectModuleCfg.Load(Path.Combine(root, "NinjectModuleCfg.config"));

            // Sources whose IsEnabled is not exactly 1 are skipped; for the rest, the Type
            // attribute of configuration/Connection in ConfigurationDocXml picks the handler.
            var apiTasks = config.DataSourceList.Where(i => i.IsEnabled == "1").ToDictionary(node => node, node =>
            {
                var doc = new XmlDocument();
                doc.LoadXml(node.ConfigurationDocXml);
                var type = BussinessHelper.Default.GetAttributeValue(doc.SelectSingleNode("configuration").SelectSingleNode("Connection"), "Type");
                
                if (docNinjectModuleCfg != null)
                {
                    // A binding in the module file takes precedence over the built-in handler for
                    // the same type.
                    var bzTemp = GetAPITaskBussiness(docNinjectModuleCfg, root, type);
                    if (bzTemp != null)
                    {
                        return bzTemp;
                    }
                }
                
                // Otherwise a type equal to a ConnectionType member name, ignoring case, gets a
                // DBBussiness; any other type throws and aborts the whole load.
                if (Enum.GetNames(typeof(ConnectionType)).Any(i => i.Equals(type, StringComparison.InvariantCultureIgnoreCase)))
                {
                    IAPITaskBussiness bz = new SOLDERA.Common.API.DatabaseAPI.DBBussiness();
                    return bz;
                }
                else
                {
                    throw new Exception("IAPITaskBussiness is not resolved: " + type);
                }
            });

            foreach (var node in apiTasks.Keys)
            {
                IAPITaskBussiness bz = apiTasks[node];
                var obj = bz.CreateDataSourceAPI(node);
                // APITaskDTO does not override equality, so each new DTO is a distinct key and
                // every enabled source adds one entry; only Source is set here.
                APITaskDTO apiTask = new APITaskDTO() 
                {
                    Source = obj,
                };
                rlt[apiTask] = bz;
            }
            return rlt;
        }

        /// <summary>
        /// Looks under the module element for a child whose name attribute is the full name of
        /// IAPITaskBussiness, ignoring case, and whose bind_name equals type exactly; returns null
        /// when none matches and throws when several do.
        /// </summary>
        public static IAPITaskBussiness GetAPITaskBussiness(XmlDocument docNinjectModuleCfg, string root, string type)
        {
            var bz = docNinjectModuleCfg.SelectSingleNode("module").ChildNodes.Cast<XmlNode>().Where(i => (BussinessHelper.Default.GetAttributeValue(i, "name") ?? "").Equals(typeof(IAPITaskBussiness).FullName, StringComparison.InvariantCultureIgnoreCase) && BussinessHelper.Default.GetAttributeValue(i, "bind_name") == type).Select(i =>
            {
                // The to attribute is read as TypeName,AssemblyName: to="A.Handler,A.Lib" loads
                // A.Lib.dll from root and instantiates A.Handler. The text after the comma is used
                // verbatim, so a space there becomes part of the file name.
                var assemblyFilePath = Path.Combine(root, BussinessHelper.Default.GetAttributeValue(i, "to").Split(',')[1] + ".dll");
                Assembly assembly = Assembly.LoadFrom(assemblyFilePath);
                return (IAPITaskBussiness)Activator.CreateInstance(assembly.GetType(BussinessHelper.Default.GetAttributeValue(i, "to").Split(',')[0]));
            }).SingleOrDefault();
            return bz;
        }
        #endregion
    }
}
