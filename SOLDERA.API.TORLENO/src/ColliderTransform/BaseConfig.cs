/*
 * Holds an Extension text shared by the table and field configs; XmlSerializer skips the raw
 * string and reads and writes it through ExtensionNode as an Extension element.
 */
using System;
using SOLDERA.API.TORLENO.StatementUp;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class BaseConfig
    {
        [XmlIgnore]
        public string Extension;

        [XmlElement("Extension")]
        public XmlNode ExtensionNode
        {
            get
            {
                return EncodingHelper.FactorCDATANode(this.Extension);
            }
            set
            {
                this.Extension = value.Value;
            }
        }
    }
}
