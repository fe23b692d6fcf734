/*
 * Attribute pair linking a shape name to one child name; PuzzleConfig.ToOptConfig groups these by
 * Shape.
 */
using System;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class ShapeChildConfig
    {
        [XmlAttribute]
        public string Shape;
        [XmlAttribute]
        public string Child;
    }
}
