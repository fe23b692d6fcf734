/*
 * Pairs a Shape name with a Value, read as a flag only when "1".
 */
using System;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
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
