/*
 * Reads a connection from XML and writes it back. CreateNew takes an XmlElement, and ReadXml runs
 * when XmlSerializer meets a Connection inside a larger document; both go through FromXElement.
 * WriteXml puts Property elements directly under the connection, so reading and then writing
 * flattens a Properties wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    /// <summary>
    /// A data source connection: its type, its settings (name/value pairs such as HOST, PORT,
    /// CATALOG, USER, PASSWORD) and the Windows account to run as. In XML:
    /// &lt;Connection Type="Sql_Server" Impersonate="false" ConnectAsUser="" ConnectAsPassword=""&gt;
    /// &lt;Property Name="HOST" Value="db01"/&gt;...&lt;/Connection&gt;; Property elements may also
    /// sit inside a Properties element.
    /// </summary>
    public class Connection : ICloneable, IXmlSerializable
    {
        public ConnectionType Type { get; set; }
        /// <summary>
        /// The dictionary uses the default comparer, so setting names match with case: HOST and
        /// host are two keys.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; }
        public bool Impersonate { get; set; }
        public string ConnectAsUser { get; set; }
        public string ConnectAsPassword { get; set; }

        public Connection()
        {
            Settings = new Dictionary<string, string>();
        }

        public static Connection CreateNew(XmlElement element)
        {
            return FromXElement(XElement.Parse(element.OuterXml));
        }

        private static Connection FromXElement(XElement element)
        {
            var connection = new Connection();
            string type = (string)element.Attribute("Type");
            if (!string.IsNullOrEmpty(type))
            {
                // Enum.Parse matches with case and also takes a number, so "4" gives Oracle; an
                // unknown name throws. A missing or empty Type leaves NULL.
                connection.Type = (ConnectionType)Enum.Parse(typeof(ConnectionType), type);
            }
            // Only "true", in any case, turns this on; "1" or a missing attribute gives false.
            connection.Impersonate = string.Equals((string)element.Attribute("Impersonate"), "true", StringComparison.OrdinalIgnoreCase);
            connection.ConnectAsUser = (string)element.Attribute("ConnectAsUser");
            connection.ConnectAsPassword = (string)element.Attribute("ConnectAsPassword");
            // Direct Property elements come before wrapped ones, and a later duplicate name
            // overwrites an earlier one. A Value attribute, even an empty one, wins over the
            // element text.
            foreach (var property in element.Elements("Property").Concat(element.Elements("Properties").Elements("Property")))
            {
                connection.Settings[(string)property.Attribute("Name")] = (string)property.Attribute("Value") ?? property.Value;
            }
            return connection;
        }

        public object Clone()
        {
            var connection = (Connection)MemberwiseClone();
            // A new dictionary, so changes to the clone's settings leave the original alone.
            connection.Settings = new Dictionary<string, string>(Settings);
            return connection;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // ReadFrom consumes the element together with its end tag, as ReadXml must. The values
            // are copied into this instance, which the serializer has already created.
            var read = FromXElement((XElement)XNode.ReadFrom(reader));
            Type = read.Type;
            Settings = read.Settings;
            Impersonate = read.Impersonate;
            ConnectAsUser = read.ConnectAsUser;
            ConnectAsPassword = read.ConnectAsPassword;
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // The serializer writes the element's start and end tags itself. Null user, password
            // and setting values are written as "" and so read back as "".
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteAttributeString("Impersonate", Impersonate ? "true" : "false");
            writer.WriteAttributeString("ConnectAsUser", ConnectAsUser ?? "");
            writer.WriteAttributeString("ConnectAsPassword", ConnectAsPassword ?? "");
            foreach (var setting in Settings)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Name", setting.Key);
                writer.WriteAttributeString("Value", setting.Value ?? "");
                writer.WriteEndElement();
            }
        }
    }
}
