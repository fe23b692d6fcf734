/*
 * Converts objects to and from XML text with XmlSerializer. StringDictionary plugs into that
 * serializer through IXmlSerializable, so a string map becomes a flat run of item elements with
 * key and value attributes. ReadXml mirrors WriteXml, and the serializer writes the wrapper
 * element around it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SOLDERA.Package
{
    /// <summary>
    /// XML (de)serialization of the package's property files.
    /// </summary>
    public static class SerializeHelper
    {
        public static T DeSerilizeObjectByXMLString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string SerilizeObject(object o)
        {
            using (var writer = new StringWriter())
            {
                // The serializer is built from the runtime type, so members of a subclass are
                // written too.
                new XmlSerializer(o.GetType()).Serialize(writer, o);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// Name/value properties, written as &lt;item key="..." value="..."/&gt; elements.
    /// </summary>
    public class StringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Checked before ReadStartElement: a self-closing wrapper has no end element, so
            // ReadEndElement would throw.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // A repeated key keeps the last value; an item without a key attribute gives a
                // null key, which the indexer rejects.
                this[reader.GetAttribute("key")] = reader.GetAttribute("value");
                // Skip also passes any child nodes of the item, so the loop reaches the next
                // sibling.
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var item in this)
            {
                writer.WriteStartElement("item");
                writer.WriteAttributeString("key", item.Key);
                writer.WriteAttributeString("value", item.Value);
                writer.WriteEndElement();
            }
        }
    }
}
