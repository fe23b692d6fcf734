/*
 * Provides small XmlElement helpers: reading an attribute with an empty-string default, escaping
 * text for XML, and selecting nodes by XPath.
 */
using System.Xml;
using System.Security;

using SOLDERALog;

namespace soldera.Extractor.VMUtil
{
    public class XMLUtil
    {
        private XmlElement xmlElement;

        public XMLUtil() { }

        public XMLUtil(XmlElement xmlElement)
        {
            this.xmlElement = xmlElement;
        }

        public string GetAttribute(XmlElement xmlElement, string attrName)
        {
            // A missing attribute returns "", the same as an attribute present with an empty
            // value.
            if (xmlElement.HasAttribute(attrName))
            {
                return xmlElement.GetAttribute(attrName);
            }
            return "";
        }

        public string Escape(string encodingTxt)
        {
            // Replaces <, >, &, double quote and apostrophe with entities, e.g. a<b becomes
            // a&lt;b.
            return SecurityElement.Escape(encodingTxt);
        }

        public XmlNodeList GetChildNodes(XmlElement xmlElement, string xPath)
        {
            return xmlElement.SelectNodes(xPath);
        }
    }
}
