/*
 * XML-bound adapter mapping settings: two attribute strings plus a list of name entries, with a
 * helper that turns that list into a lookup from each entry's Source to its Adapter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO {
    public class DocAdapterConfig
    {
        [ XmlAttribute ]
        public string Routes;
        [ XmlAttribute ]
        public string Types;

        [ XmlArray ]
        public List<NameAdapterConfig> Names = new List<NameAdapterConfig>();

        public static IDictionary<string, string> ToOptDictionary( IList<NameAdapterConfig> names ) {
            // ToDictionary throws if two entries share a Source or if any Source is null, so each
            // Source must be unique and set.
            return names.ToDictionary( item => item.Source, item => item.Adapter );
        }
    }
}
