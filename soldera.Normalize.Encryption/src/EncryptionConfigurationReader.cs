/*
 * Loads an XML configuration document once, when the reader is built, and answers each lookup with
 * an XPath query against it. Events of type 'encryption' map source tables and fields to an
 * ordered list of filter classes and their key paths. Events of type 'decryption' supply identify
 * attributes, field lists and primary keys, and key-generators map ids and classes to attributes.
 * Table and field names passed in are lower-cased before they are compared, so names in the file
 * must be written in lower case to match. GetFilters depends on GetEventID to find the event that
 * owns a table.
 */
using System;
using soldera.Normalize.Encryption.Common;
using System.Xml;

namespace soldera.Normalize.Encryption
{
    internal class EncryptionConfigurationReader : FilterConfigurationReader
    {
        /// <summary>
        /// Static, so it is shared by every instance and each construction overwrites it.
        /// </summary>
        private static string filePath;
        /// <summary>
        /// The loaded document that every query below runs against.
        /// </summary>
        private XMLReader xml = new XMLReader();

        /// <summary>
        /// Loading happens here, so no separate load call is needed before querying; an exception
        /// from Load is not caught in this class.
        /// </summary>
        public EncryptionConfigurationReader(string file)
        {
            filePath = file;
            xml.Load(filePath);
        }

        /// <summary>
        /// True when any encryption event lists the table; tables named only under decryption
        /// events do not count. For example, "Customer" matches name="customer" but not
        /// name="Customer".
        /// </summary>
        public bool CheckTable(string table)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@type='encryption']/" + 
                                                    "source/table");
            foreach (XmlNode n in nodeList)
            {
                XmlElement e = (XmlElement)n;
                // Only the argument is lower-cased; the attribute is compared exactly as written.
                if (table.ToLower() == e.GetAttribute("name"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only under tables whose name equals the lower-cased table, inside encryption
        /// events; the field is lower-cased the same way.
        /// </summary>
        public bool CheckField(string field, string table)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/" + 
                                                   "filt-event[@type='encryption']/" +
                                                   "source/table[@name='" + table.ToLower() + "']/field");
            foreach (XmlNode n in nodeList)
            {
                XmlElement e = (XmlElement)n;
                if (field.ToLower() == e.GetAttribute("name"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the owning encryption event through GetEventID, then returns the class
        /// attribute of each of its filters in document order. That order is the order in which the
        /// manager adds filters to the chain. No filters gives an empty array; any exception gives
        /// null.
        /// </summary>
        public string[] GetFilters(string table)
        {
            try
            {
                XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/" + 
                                                       "filt-event[@type='encryption']" +
                                                       "[@id='" + GetEventID(table.ToLower()) + "']" + 
                                                       "/filters/filter");
                string[] filters = new string[nodeList.Count];
                for (int i = 0; i < nodeList.Count; i++)
                {
                    // The class attribute holds a type name, which the manager passes to
                    // Type.GetType.
                    filters[i] = ((XmlElement)nodeList[i]).GetAttribute("class");
                }

                return filters;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Matches the event by id whatever its type, and returns table names as written in the
        /// file, not lower-cased.
        /// </summary>
        public string[] GetAllTables(string id)
        {
            try
            {
               XmlNodeList nodeList =  xml.SelectNodes("/configuration/filt-events/filt-event[@id='" + id 
                                                                                       + "']/source/table");
               string[] tables = new string[nodeList.Count];
               for (int i = 0; i < tables.Length; i++)
               {
                   XmlElement element = (XmlElement)nodeList[i];
                   tables[i] = element.GetAttribute("name");
               }
               return tables;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// When several encryption events list the table, the first in document order supplies the
        /// id. Any exception, such as reading an attribute from a node that was not found, turns
        /// into null.
        /// </summary>
        public string GetEventID(string table)
        {
            try
            {
                XmlNode node = xml.SelectSingleNode("/configuration/filt-events/filt-event"
                                                   + "[@type='encryption']"
                                                   + "[child::source/child::table/@name='" + table.ToLower() + "']");
                XmlElement element = (XmlElement)node;
                return element.GetAttribute("id");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the filter by its name attribute, not its class, across every event. The result is
        /// true only for the exact text "true". Unlike the lookups wrapped in try, this one has no
        /// catch, so a failure reaches the caller.
        /// </summary>
        public bool GetAutoGenerated(string filter)
        {
            XmlNode node = xml.SelectSingleNode("/configuration/filt-events/filt-event/filters/filter[@name='" + filter 
                                                 + "']");
            XmlElement element = (XmlElement)node;
            if (element.GetAttribute("auto-generated") == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up a key-generator by id and returns its class attribute, or null on any
        /// exception.
        /// </summary>
        public string GetGenerator(string id)
        {
            try
            {
                XmlNode node = xml.SelectSingleNode("/configuration/key-generators/key-generator[@id='" + id + "']");
                XmlElement element = (XmlElement)node;
                return element.GetAttribute("class");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Selects the key with the given path, under the filter with the given class, in the event
        /// with the given id, and returns that key's generator attribute.
        /// </summary>
        public string GetGeneratorID(string id, string filter, string path)
        {
            try
            {
                XmlNode node = xml.SelectSingleNode("/configuration/filt-events/filt-event[@id='" + id 
                                                        + "']/filters/filter[@class='" + filter + "']" 
                                                        + "/key" + "[@path='" + path + "']");
                XmlElement element = (XmlElement)node;
                return element.GetAttribute("generator");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only keys whose type is 'encryption' are returned, in document order; the manager reads
        /// the first of them.
        /// </summary>
        public string[] GetKeyPaths(string id, string filter)
        {
            try
            {
                XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@id='" + id 
                                                        + "']/filters/" + "filter[@class='" + filter + "']" 
                                                        + "/key[@type='encryption']");
                string[] paths = new string[nodeList.Count];
                for (int i = 0; i < nodeList.Count; i++)
                {
                    paths[i] = ((XmlElement)nodeList[i]).GetAttribute("path");
                }
                return paths;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Matches the key-generator by class and yields true only when its type attribute is
        /// exactly "true"; it has no catch.
        /// </summary>
        public bool ReturnGeneratorType(string generator)
        {
            XmlNode node = xml.SelectSingleNode("/configuration/key-generators/key-generator[@class='" + generator 
                                                                                                       + "']");
            XmlElement element = (XmlElement)node;
            if (element.GetAttribute("type") == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads decryption events only, and returns null when no such table is listed.
        /// </summary>
        public string IdentifyTable(string table)
        {
            XmlNode node = xml.SelectSingleNode("/configuration/filt-events/filt-event[@type='decryption']" 
                                                    +"/source/table[@name='" + table.ToLower() + "']");
            if (node != null)
            {
                XmlElement element = (XmlElement)node;
                return element.GetAttribute("identify");
            }
            return null;
        }

        /// <summary>
        /// Needs both the table and the field to be listed under a decryption event.
        /// </summary>
        public string IdentifyField(string field, string table)
        {
            XmlNode node = xml.SelectSingleNode("/configuration/filt-events/filt-event[@type='decryption']/source/table[@name='" 
                                                + table.ToLower() + "']/field[@name='" 
                                                + field.ToLower() + "']");
            if (node != null)
            {
                XmlElement element = (XmlElement)node;
                return element.GetAttribute("identify");
            }
            return null;
        }

        /// <summary>
        /// Returns field names from decryption events as written in the file; a listed table with
        /// no fields gives an empty array.
        /// </summary>
        public string[] GetAllFields(string table)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@type='decryption']/source/table[@name='" 
                                                + table.ToLower() + "']/field");
            if (nodeList != null)
            {
                string[] fields = new string[nodeList.Count];
                for (int i = 0; i < fields.Length; i++)
                {
                    XmlElement inst = (XmlElement)nodeList[i];
                    fields[i] = inst.GetAttribute("name");
                }
                return fields;
            }
            return null;
        }

        /// <summary>
        /// Encryption events only, and only fields whose encrypt_cache attribute is exactly '1'.
        /// </summary>
        public string[] GetCacheFields(string table)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@type='encryption']/source/table[@name='"
                                               + table.ToLower() + "']/field[@encrypt_cache='1']");
            if (nodeList != null)
            {
                string[] fields = new string[nodeList.Count];
                for (int i = 0; i < fields.Length; i++)
                {
                    XmlElement inst = (XmlElement)nodeList[i];
                    fields[i] = inst.GetAttribute("name");
                }
                return fields;
            }
            return null;
        }

        /// <summary>
        /// Collects the name of each primary element under the table in decryption events.
        /// </summary>
        public string[] GetPrimaryKeys(string table)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@type='decryption']/source/table[@name='"
                                                   + table.ToLower() + "']/primary");
            if (nodeList != null)
            {
                string[] keys = new string[nodeList.Count];
                for (int i = 0; i < keys.Length; i++)
                {
                    XmlElement inst = (XmlElement)nodeList[i];
                    keys[i] = inst.GetAttribute("name");
                }
                return keys;
            }
            return null;
       
       }

        /// <summary>
        /// Matches by id regardless of event type; the manager calls this with "default".
        /// </summary>
        public string[] GetFiltersById(string id)
        {
            XmlNodeList nodeList = xml.SelectNodes("/configuration/filt-events/filt-event[@id='" + id 
                                                        + "']/filters/" + "filter");
            if (nodeList != null)
            {
                string[] filterNames = new string[nodeList.Count];
                for (int i = 0; i < filterNames.Length; i++)
                {
                    filterNames[i] = ((XmlElement)nodeList[i]).GetAttribute("class");
                }
                return filterNames;
            }
            return null;
        }
    }
}
