/*
 * Builds a typed data source API object from an XML configuration block. XmlSerializer fills
 * DataSourceConfig, and Configuration takes the child element. CreateDataSourceAPI reads the
 * attributes and the Property children of its Connection element. For each value it tries to
 * decode it, writes the result back into the XML and copies it onto a same-named public property
 * of the new object. Because values are written back, ConfigurationDocXml read after that call
 * shows the decoded values.
 */
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Reflection;
using SOLDERALog;

namespace SOLDERA.Common.API.APIStack
{
    [Serializable]
    public class DataSourceConfig
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string IsEnabled { get; set; }
        [XmlAttribute]
        public string IsPrimary { get; set; }
        [XmlAnyElement]
        public XmlElement Configuration { get; set; }

        public string ConfigurationDocXml
        {
            get {
                // Reparsing through XElement gives its formatted text without a declaration, so
                // one is prepended.
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + XElement.Parse(Configuration.OuterXml);

            }
        }
        /// <summary>
        /// The flags are strings, so new instances start enabled ("1") and not primary ("0") unless
        /// the XML sets them.
        /// </summary>
        public DataSourceConfig()
        {
            this.IsEnabled = "1";
            this.IsPrimary = "0";
        }

        public static T CreateDataSourceAPI<T>(DataSourceConfig dataSourceConfig) where T : DataSourceAPI
        {
            // T needs a public parameterless constructor.
            T dsapi = Activator.CreateInstance<T>();
            dsapi.DataSourceConfig = dataSourceConfig;
            // For example, a Server attribute on Connection sets dsapi.Server when T has such a
            // public property.
            foreach (XmlAttribute attribute in dataSourceConfig.Configuration.SelectSingleNode("Connection").Attributes.Cast<XmlAttribute>())
            {
                if (attribute != null)
                {
                    string value = attribute.Value;
                    try
                    {
                        value = EncryptUtil.Decode(value);
                    }
                    catch (Exception ex)
                    {
                        // A value that fails to decode is kept unchanged as plain text.
                        SOLDERALogger.DEFAULT.Debug("Decode falied for " + attribute.Name + ", using the original value now.", ex);
                    }
                    attribute.Value = value;
                    PropertyInfo propertyInfo = typeof(T).GetProperty(attribute.Name);
                    // Names with no matching public property on T are skipped, and the match is
                    // case-sensitive.
                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(dsapi, value);
                    }
                }
            }
            // Property children carry Name and Value attributes, and those without Value are
            // ignored.
            foreach (XmlElement element in dataSourceConfig.Configuration.SelectSingleNode("Connection").SelectNodes("Property").Cast<XmlElement>())
            {
                if (element.HasAttribute("Value"))
                {
                    string value = element.Attributes["Value"].Value;
                    try
                    {
                        value = EncryptUtil.Decode(value);
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.DEFAULT.Debug("Decode falied for " + element.GetAttribute("Name") + ", using the original value now.", ex);
                    }
                    element.Attributes["Value"].Value = value;
                    PropertyInfo propertyInfo = typeof(T).GetProperty(element.Attributes["Name"].Value);
                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(dsapi, value);
                    }
                }
            }
            return dsapi;
        }
    }
}
