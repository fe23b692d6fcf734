/*
 * Describes one field mapping from a Source name to a Desire name, with every option kept as raw
 * attribute text; TableClusterConfig.ToOptConfig later turns it into the typed field config.
 */
using System;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class FieldMapConfig:BaseConfig
    {
        [XmlAttribute]
        public string Source;

        [XmlAttribute]
        public string Desire;

        [XmlAttribute]
        public string Required;

        /// <summary>
        /// Empty means no index; any other text goes through int.Parse, so non-numeric text throws
        /// FormatException during conversion.
        /// </summary>
        [XmlAttribute]
        public string ShadowIndex;

        [XmlAttribute]
        public string DefaultValue;

        [XmlAttribute]
        public string DestMaxLength;

        [XmlAttribute]
        public string InvisibleInRow;

        /// <summary>
        /// 在父子结构中，本分片中此字段应该可以被添加到哪个父分片。
        /// </summary>
        [XmlAttribute]
        public string AdditionChildOf;

        /// <summary>
        /// 在聚类分片中，本字段是否作为分片的标识（如PARENTLINK ID）
        /// </summary>
        [XmlAttribute]
        public string ClusterKeyName;

        /// <summary>
        /// 在聚类分片中，本字段是否作为分片的互斥信号。
        /// </summary>
        [XmlAttribute]
        public string ClusterMutexName;
    }
}
