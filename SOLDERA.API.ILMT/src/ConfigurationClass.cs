/*
 * Holds the configuration that is read and written with XmlSerializer. Conf is the root and
 * carries run settings, pass-through values and authentication values. Its two lookup tables are
 * skipped by the serializer, so code must fill them.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using SOLDERALog;

namespace SOLDERA.API.ILMT
{
    /// <summary>
    /// Keeps the authentication values as plain strings; the timeout is stored as text and is not
    /// parsed here.
    /// </summary>
    public class Auth
    {
        [XmlElement(ElementName = "authSource")]
        public string authSource { get; set; }
        [XmlElement(ElementName = "authKey")]
        public string authKey { get; set; }
        [XmlElement(ElementName = "clientTimeOut")]
        public string clientTimeOut { get; set; }
    }
    public class Conf
    {
        public Conf()
        {
            settings = new Settings();
            apiDict = new Dictionary<string, Dictionary<string, List<MappedValue>>>();
        }

        [XmlElement(ElementName = "settings")]
        public Settings settings { get; set; }

        [XmlElement(ElementName = "passThroughValues")]
        public StringBuilder passThrough { get; set; }

        /// <summary>
        /// XmlIgnore makes the serializer skip this table. The constructor starts it empty, keyed
        /// by two string levels that lead to lists of MappedValue.
        /// </summary>
        [XmlIgnore]
        [XmlElement(ElementName = "apiConfig")]
        public Dictionary<string, Dictionary<string, List<MappedValue>>> apiDict { get; set; }
        /// <summary>
        /// The serializer also skips this table, and the constructor does not set it, so it stays
        /// null until code assigns it.
        /// </summary>
        [XmlIgnore]
        [XmlElement(ElementName = "TableSettings")]
        public Dictionary<string, TableSettings> TableSettings { get; set; }
        /// <summary>
        /// With no attribute, the serializer uses the property name auth as the element name.
        /// </summary>
        public Auth auth {get; set;}
        

    }
    public class Settings
    {
        public Settings()
        {
            // This is the default when the XML has no waitForProgressMinutes element; an element
            // that is present overwrites it.
            WaitForProgressMinutes = 10;
        }
       
        [XmlElement(ElementName = "waitForProgressMinutes")]
        public int WaitForProgressMinutes { get; set; }
    }
    public class MappedValue
    {
        
        [XmlElement(ElementName = "Key")]
        public string Key { get; set; }
        [XmlElement(ElementName = "Destination")]
        public string Destination { get; set; }
    }

}
