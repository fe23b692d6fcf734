/*
 * Turns an extractor configuration into XML text and back, with one XmlSerializer shared by
 * FromXML and ToXML. The Connection element is handled by Connection's own XML code. The
 * constructor fills every list, so a file without a section still gives an empty list, not null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using torsatra.Common.Model;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// An extractor configuration file:
    /// &lt;configuration DiscoveredSource="" LoaderConfig="" IsExternalEncryptDataOn="false"&gt;
    /// &lt;Connection .../&gt; &lt;BeginScripts&gt;&lt;Script/&gt;...&lt;/BeginScripts&gt;
    /// &lt;SessionStart&gt;&lt;Script/&gt;...&lt;/SessionStart&gt; &lt;FinalScripts&gt;&lt;Script/&gt;...&lt;/FinalScripts&gt;
    /// &lt;Tables&gt;&lt;Table .../&gt;...&lt;/Tables&gt; &lt;/configuration&gt;
    /// </summary>
    [XmlRoot("configuration")]
    public class TaskExtractorConfig
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(TaskExtractorConfig));

        [XmlAttribute]
        public string DiscoveredSource { get; set; }
        [XmlAttribute]
        public string LoaderConfig { get; set; }
        /// <summary>
        /// Read as xs:boolean, so the text is "true", "false", "1" or "0"; a missing attribute
        /// gives false.
        /// </summary>
        [XmlAttribute]
        public bool IsExternalEncryptDataOn { get; set; }

        public Connection Connection { get; set; }

        [XmlArray("BeginScripts"), XmlArrayItem("Script")]
        public List<string> BeginScripts { get; set; }
        [XmlArray("SessionStart"), XmlArrayItem("Script")]
        public List<string> SessionStart { get; set; }
        [XmlArray("FinalScripts"), XmlArrayItem("Script")]
        public List<string> FinalScripts { get; set; }
        [XmlArray("Tables"), XmlArrayItem("Table")]
        public List<TaskExtractorConfigTable> Tables { get; set; }

        public TaskExtractorConfig()
        {
            Connection = new Connection();
            BeginScripts = new List<string>();
            SessionStart = new List<string>();
            FinalScripts = new List<string>();
            Tables = new List<TaskExtractorConfigTable>();
        }

        public static TaskExtractorConfig FromXML(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                // A null xml makes StringReader throw; malformed XML makes Deserialize throw
                // InvalidOperationException.
                return (TaskExtractorConfig)serializer.Deserialize(reader);
            }
        }

        public static string ToXML(TaskExtractorConfig config)
        {
            using (var writer = new Utf8StringWriter())
            {
                // Properties left null are not written, so FromXML gives them back as the
                // constructor's empty lists or as null strings.
                serializer.Serialize(writer, config);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Makes the XML declaration say utf-8, the encoding the text is saved in.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// The serializer takes the declaration's encoding from this property; a plain
            /// StringWriter would report UTF-16. The result is still a .NET string until it is
            /// saved.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
