/*
 * Database step section. The constructor presets an empty DatabaseLogin, which stays in place when
 * the XML has no such element.
 */
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
   public class DBAction : ConfigObj
    {
        public DBAction()
        {
            DatabaseLogin = new DatabaseLogin ();
        }
        [XmlElement]
        public DatabaseLogin DatabaseLogin { get; set; }
    }
}
