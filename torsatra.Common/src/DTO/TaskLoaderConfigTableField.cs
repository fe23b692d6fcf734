using System.Xml.Serialization;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// An output column. A field with an Expression (other than "inherit") adds a computed
    /// column named Name.
    /// </summary>
    public class TaskLoaderConfigTableField
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string FileColumnName { get; set; }
        [XmlAttribute]
        public string Expression { get; set; }
    }
}
