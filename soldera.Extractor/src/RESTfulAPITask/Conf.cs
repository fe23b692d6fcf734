/*
 * Holds configuration for the RESTful API task: a Conf carries pass-through text, auth settings
 * and a per-API map from source names to key/destination mappings, and a Token names one such
 * mapping set. Constructors create only the dictionaries, so passThrough and auth stay null until
 * they are assigned.
 */
using System.Collections.Generic;
using System.Text;

namespace soldera.Extractor.RESTfulAPITask
{
    public class MappedValue
    {
        public string Key { get; set; }
        public string Destination { get; set; }
    }
    public class Token
    {
        public string Name { get; set; }        
        public Dictionary<string, List<MappedValue>> SourceMapValueDict;
        public Token()
        {
            this.SourceMapValueDict = new Dictionary<string, List<MappedValue>>();
        }
    }
    public class Auth
    {
        public string authSource { get; set; }
        public string authKey { get; set; }
        /// <summary>
        /// The timeout is kept as a string; nothing here parses it.
        /// </summary>
        public string clientTimeOut { get; set; }
    }

    public class Conf
    {
        public StringBuilder passThrough { get; set; }
        public Dictionary<string, Dictionary<string, List<MappedValue>>> apiDict { get; set; }
        public Auth auth {get;set;}
        public Conf()
        {
            apiDict = new Dictionary<string, Dictionary<string, List<MappedValue>>>();
        }
    }
}
