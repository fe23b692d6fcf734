/*
 * Tanium step section. Its InputFolder is the folder the console run hands to the JSON extractor.
 */
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
    public class TaniumAction : ConfigObj
    {
        [XmlAttribute]
        public string InputFolder { get; set; }
    }
}
