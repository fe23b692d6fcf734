/*
 * Holds the XML-facing settings for how shapes nest and close, and converts them into the typed
 * AbstractCollider.PuzzleConfig. Shape and child pairs are kept as flat lists for serialization
 * and regrouped into per-shape maps on conversion. Each on/off option is text that becomes true
 * only when it is exactly "1".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class PuzzleConfig
    {
        [XmlArray]
        public List<ShapeChildConfig> AdditionChild = new List<ShapeChildConfig>();

        [XmlArray]
        public List<ShapeChildConfig> OverWriteChild = new List<ShapeChildConfig>();

        [XmlArray]
        public List<ShapeValueConfig> ClosingChild = new List<ShapeValueConfig>();

        [XmlAttribute]
        public string CloseChild;

        /// <summary>
        /// XML节点间的分隔符。
        /// </summary>
        [XmlAttribute]
        public string PathSeparator;

        /// <summary>
        /// 当获取值为1时，当分片中只有一个字段时，将分片做封闭。
        /// </summary>
        [XmlAttribute]
        public string CloseSingleElement;

        /// <summary>
        /// 当获取值为1时对Name进行trim操作。
        /// </summary>
        [XmlAttribute]
        public string TrimNameAtPostRead;

        /// <summary>
        /// 当获取值为1时对Value进行trim操作。
        /// </summary>
        [XmlAttribute]
        public string TrimValueAtPostRead;

        /// <summary>
        /// Builds the typed config in one pass. GroupBy keys each Shape once and keeps its children
        /// in input order, so pairs (A,x), (B,y), (A,z) become A→[x,z] and B→[y]. All with a
        /// predicate that always returns true simply visits every group.
        /// </summary>
        public static AbstractCollider.PuzzleConfig ToOptConfig(PuzzleConfig puzzleConfig)
        {
            AbstractCollider.PuzzleConfig config = new AbstractCollider.PuzzleConfig();
            puzzleConfig.AdditionChild.GroupBy(add => add.Shape).All(grp =>
            {
                config.AdditionShapeChildMap.Add(grp.Key, grp.Select(add => add.Child).ToList());
                return true;
            });

            puzzleConfig.OverWriteChild.GroupBy(owr => owr.Shape).All(grp =>
            {
                config.OverWriteShapeChildMap.Add(grp.Key, grp.Select(add => add.Child).ToList());
                return true;
            });

            config.IsAsCloseChild = puzzleConfig.CloseChild == "1";
            config.PathSeparator = puzzleConfig.PathSeparator;
            
            // ClosingChild is not grouped, so each entry is added as its own Shape key with a flag
            // that is true only for Value "1".
            puzzleConfig.ClosingChild.All(cls =>
            {
                config.CloseAsChildMap.Add(cls.Shape, cls.Value == "1");
                return true;
            });
            
            config.IsCloseSingleElement=puzzleConfig.CloseSingleElement=="1";
            config.IsTrimNameAtPostRead = puzzleConfig.TrimNameAtPostRead == "1";
            config.IsTrimValueAtPostRead = puzzleConfig.TrimValueAtPostRead == "1";

            return config;
        }
    }
}
