/*
 * Pairs a Source string with an Adapter string, each serialized as an XML attribute.
 */
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    public class NameAdapterConfig
    {
        [XmlAttribute]
        public string Source;
        [XmlAttribute]
        public string Adapter;
    }
}
