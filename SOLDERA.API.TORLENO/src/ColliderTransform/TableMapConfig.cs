/*
 * Describes one output table: its fields, the row initial values, and which shape and row
 * directors to use, named by attribute or given as scripts.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class TableMapConfig:BaseConfig
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string SkipOutput;

        [XmlAttribute]
        public string ShadowCopy;

        /// <summary>
        /// 控制sharp的抽取对象
        /// </summary>
        [XmlAttribute]
        public string ShapeDirector;

        /// <summary>
        /// 控制行的Post处理
        /// </summary>
        [XmlAttribute]
        public string RowDirector;

        /// <summary>
        /// When set, takes precedence over ShapeDirector in FactorGetDirector; serialized as a
        /// child element.
        /// </summary>
        public ScriptConfig ShapeDirectorScript;

        public ScriptConfig RowDirectorScript;

        [XmlArray]
        public List<FieldMapConfig> Fields = new List<FieldMapConfig>();

        [XmlArray]
        public List<FieldMapConfig> RowInit = new List<FieldMapConfig>();
    }
}
