/*
 * Shape name with a flag string, which PuzzleConfig.ToOptConfig reads as true only when "1".
 */
using System;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class ShapeValueConfig
    {
        [XmlAttribute]
        public string Shape;
        [XmlAttribute]
        public string Value;
    }
}
