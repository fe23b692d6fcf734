using System.Xml;

namespace SOLDERA.Common.API.StreamAdapter.XmlModification
{
    /// <summary>
    /// One node read from the source document (element, attribute, text or end element), kept so
    /// adapters can write it again or replay it later.
    /// </summary>
    public class RecordElement
    {
        public XmlNodeType NodeType;
        public string Name;
        public string Value;
        public bool IsEmptyElement;
    }
}
