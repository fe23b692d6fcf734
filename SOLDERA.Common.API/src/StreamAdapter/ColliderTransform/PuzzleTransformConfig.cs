/*
 * Root of the transform configuration as deserialized from XML, tying together the connection
 * text, table mapping, schema and scripts, while batching, folder and parallelism settings stay as
 * raw attribute strings.
 */
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System;
using System.Collections.Generic;
using System.Web.Helpers;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class PuzzleTransformConfig
    {
        [XmlElement("Connection")]
        public XmlNode ConnectionNode { get { return EncodingHelper.FactorCDATANode(Connection); } set { Connection = value.Value; } }
        [XmlIgnore]
        public string Connection;
        [XmlElement]
        public TableClusterConfig Mapping = new TableClusterConfig();
        [XmlElement]
        public PuzzleConfig Schema = new PuzzleConfig();
        [XmlArray]
        public List<ScriptConfig> Scripts = new List<ScriptConfig>();
        [XmlAttribute]
        public string OutGoingRowCountInBatch;
        [XmlAttribute]
        public string OutGoingRowTiggerByShapeSize;
        [XmlAttribute]
        public string OutGoingFileCountInBatch;
        [XmlAttribute]
        public string InputFolder;
        [XmlAttribute]
        public string OutputFolder;
        [XmlAttribute]
        public string InputParallelOptions;
        [XmlAttribute]
        public string OutputParallelOptions;
        [XmlAttribute]
        public string InputFetchSize;
        [XmlAttribute]
        public string InputParallelOptions_EXPRESS;
        [XmlAttribute]
        public string OutputParallelOptions_EXPRESS;
        /// <summary>
        /// With no XML attribute, XmlSerializer handles this public array as a child element by
        /// default.
        /// </summary>
        public string[] InputFiles;
    }
}
