/*
 * Holds schema settings as read from XML and converts them into the AbstractCollider.PuzzleConfig
 * used at run time, turning shape/child lists into per-shape maps and attribute strings into
 * booleans.
 */
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class PuzzleConfig
    {
        [XmlArray]
        public List<ShapeChildConfig>
            AdditionChild = new List<ShapeChildConfig>();
        [XmlArray]
        public List<ShapeChildConfig>
            OverWriteChild = new List<ShapeChildConfig>();
        [XmlArray]
        public List<ShapeValueConfig> ClosingChild = new List<ShapeValueConfig>();
        [XmlAttribute]
        public string CloseChild;
        [XmlAttribute]
        public string PathSeparator;
        [XmlAttribute]
        public string CloseSingleElement;
        [XmlAttribute]
        public string TrimNameAtPostRead;
        [XmlAttribute]
        public string TrimValueAtPostRead;

        static public AbstractCollider.PuzzleConfig ToOptConfig(PuzzleConfig puzzleConfig)
        {
            var targetConfig = new AbstractCollider.PuzzleConfig();
            // Grouping by Shape adds each shape once with its children in list order, so
            // (A,x),(A,y),(B,z) becomes A: [x, y] and B: [z]; All with a constant true just visits
            // every group.
            puzzleConfig.AdditionChild.GroupBy(add => add.Shape)
                .All(grp =>
                {
                    targetConfig.AdditionShapeChildMap.Add(grp.Key, grp.Select(add => add.Child).ToList());
                    return true;
                });
            puzzleConfig.OverWriteChild.GroupBy(owr => owr.Shape)
                .All(grp =>
                {
                    targetConfig.OverWriteShapeChildMap.Add(grp.Key, grp.Select(add => add.Child).ToList());
                    return true;
                });

            // Only the exact string "1" gives true; null, empty, "true" or "0" all give false, and
            // the same holds for the flags below.
            targetConfig.IsAsCloseChild = puzzleConfig.CloseChild == "1";
            targetConfig.PathSeparator = puzzleConfig.PathSeparator;
            // Unlike the two lists above, these entries are not grouped, so each item adds its own
            // Shape key.
            puzzleConfig.ClosingChild
                .All(cls =>
                {
                    targetConfig.CloseAsChildMap.Add(cls.Shape, cls.Value == "1");
                    return true;
                });
            targetConfig.IsCloseSingleElement = puzzleConfig.CloseSingleElement == "1";
            targetConfig.IsTrimNameAtPostRead = puzzleConfig.TrimNameAtPostRead=="1";
            targetConfig.IsTrimValueAtPostRead = puzzleConfig.TrimValueAtPostRead == "1";
            return targetConfig;
        }
    }
}
