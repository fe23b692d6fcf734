/*
 * Defines XML-serializable mapping settings: a base class carrying free-text Extension, and a
 * field-mapping subclass whose settings are all kept as string attributes, later turned into typed
 * values by TableClusterConfig.ToOptConfig.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class BaseConfig
    {
        [XmlElement("Extension")]
        public XmlNode ExtensionNode { get { return EncodingHelper.FactorCDATANode(Extension); } set { Extension = value.Value; } }
        [XmlIgnore]
        public string Extension;
    }

    [Serializable]
    public class FieldMapConfig : BaseConfig
    {
        [XmlAttribute]
        public string Source;

        [XmlAttribute]
        public string Desire;

        [XmlAttribute]
        public string Required;

        [XmlAttribute]
        public string ShadowIndex;

        [XmlAttribute]
        public string DefaultValue;

        [XmlAttribute]
        public string DestMaxLength;

        [XmlAttribute]
        public string InvisibleInRow;

        [XmlAttribute]
        public string AdditionChildOf;

        [XmlAttribute]
        public string ClusterKeyName;

        [XmlAttribute]
        public string ClusterMutexName;
    }
}
