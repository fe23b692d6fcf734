/*
 * Supplies the XML reader and writer settings and the node-adapter maps used by file-based stream
 * transforms. Writer settings carry the upper-case UTF-8 encoding. The by-type map copies the
 * default adapter map from XmlAdapter and swaps only the Text entry for one that escapes the text
 * itself. The by-route map starts empty for callers to fill.
 */
namespace SOLDERA.Common.API.StreamAdapter.NormTransform.FileTransform {
    using SOLDERA.Common.API.StreamAdapter.StatementUp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    public static class FileAdapter
    {
        public static System.Xml.XmlReaderSettings FactorXmlReaderSettings() {
            return new System.Xml.XmlReaderSettings();
        }
        public static System.Xml.XmlWriterSettings FactorXmlWriterSettings()
        {
            return new System.Xml.XmlWriterSettings()
            {
                Encoding = SOLDERA.Common.API.StreamAdapter.StatementUp.UpperCaseUTF8Encoding.UpperCaseUTF8
            };
        }
        /// <summary>
        /// Keys are predicates over a string, so a lookup has to test each predicate in turn.
        /// Nothing is registered here.
        /// </summary>
        public static IDictionary<Func<string, bool>, SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.NodeAdapter> STREAMAdapterMapByRoute = new Dictionary<Func<string, bool>, SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.NodeAdapter>();
        public static IDictionary<XmlNodeType, SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.NodeAdapter> STREAMAdapterMapByType =
            SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
            {
                SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.NodeAdapter adapter;
                XmlNodeType xmlNodeType = item.Key;
                // WriteRaw bypasses the writer's own escaping, so the value is escaped first. For
                // example, "a<b&c" is written as "a&lt;b&amp;c". Without this step the output
                // would not be well-formed XML.
                if(xmlNodeType == XmlNodeType.Text) {
                    adapter = new SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.NodeAdapter((@operator, operand) => {
                        var value = SecurityElement.Escape(operand.RecordElement.Value);
                        @operator.Writer.Accessor.WriteRaw(value);
                    });
                } else {
                    // Every node type other than Text keeps the default adapter unchanged.
                    adapter = item.Value;
                }
                return adapter;
            }
        );
    }
}
