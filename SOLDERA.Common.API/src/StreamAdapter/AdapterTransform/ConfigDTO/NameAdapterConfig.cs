/*
 * Declares an XML-serializable pair, read from attributes, that links a source name to an adapter
 * name.
 */
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO
{
    public class NameAdapterConfig
    {
        [XmlAttribute]
        public string Source;

        [XmlAttribute]
        public string Adapter;
    }
}
