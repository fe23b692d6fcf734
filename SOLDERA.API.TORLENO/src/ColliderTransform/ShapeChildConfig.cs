/*
 * Pairs a Shape name with one Child name; PuzzleConfig groups such pairs by Shape.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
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
