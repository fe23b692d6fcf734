/*
 * Builds a configuration AppSettingsSection either from a raw XML string or from an XmlNode that
 * was already selected. An XML string takes precedence. It is parsed, and under its root
 * "configuration" element a "Connection" element is tried first, through its "Properties" child
 * and that child's "Property" items. If there is no "Connection" element, an "appSettings" element
 * is tried, through its "add" items. Only if the string is empty or yields neither does the stored
 * node get read as a properties node. Every value goes through a decode attempt and is kept as
 * written when decoding fails. The section is rebuilt from scratch on each read of the property.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Xml;

namespace SOLDERA.Common.API.ConfigItem
{
    public class ConnectionSection
    {
        private string configXml;
        private XmlNode connection;

        public ConnectionSection(string configXml)
        {
            this.configXml = configXml;
        }

        public ConnectionSection(XmlNode connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Nothing is cached, so each get parses and decodes again. A string-built instance whose
        /// XML has neither element has a null node, so it reaches the throw below.
        /// </summary>
        public AppSettingsSection AppSettingsSection
        {
            get
            {
                if (!string.IsNullOrEmpty(this.configXml))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(this.configXml);
                    XmlNode configurationNode = doc.SelectSingleNode("configuration");
                    XmlNode connectionNode = configurationNode.SelectSingleNode("Connection");
                    if (connectionNode != null)
                    {
                        return ReadConfiguration(connectionNode.SelectSingleNode("Properties"));
                    }
                    XmlNode appSettingsNode = configurationNode.SelectSingleNode("appSettings");
                    if (appSettingsNode != null)
                    {
                        return ReadAppSettings(appSettingsNode);
                    }
                }

                if (connection != null)
                {
                    return ReadConfiguration(connection);
                }

                throw new Exception("AppSettingsSection is not solved.");
            }
        }

        /// <summary>
        /// Each "Property" element gives one setting keyed by its "Name" attribute. The value comes
        /// from a "Value" attribute when there is one, or else from the value of the element's
        /// first child node, such as inline text.
        /// </summary>
        private static AppSettingsSection ReadConfiguration(XmlNode dataSourceConfig)
        {
            AppSettingsSection section = new AppSettingsSection();
            string value;
            foreach (XmlElement dataSourceItemConfig in dataSourceConfig.SelectNodes("Property").Cast<XmlElement>())
            {
                value = "";
                if (dataSourceItemConfig.HasAttribute("Value"))
                {
                    value = dataSourceItemConfig.Attributes["Value"].Value;
                }
                else
                {
                    value = dataSourceItemConfig.FirstChild.Value;
                }
               
                // The decode is attempted on every value, so encoded and plain values can sit side
                // by side. A failure is logged at debug level and the undecoded value is kept.
                try
                {
                    value = torsatra.Common.Util.EncryptUtil.Decode(value);
                }
                catch (Exception e)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug("Decode falied, using the original value now.", e);
                }
                
                section.Settings.Add(dataSourceItemConfig.Attributes["Name"].Value, value);
            }

            return section;
        }

        /// <summary>
        /// Follows the standard appSettings shape: lowercase "key" and "value" attributes on "add"
        /// elements. An "add" element without a "value" attribute is skipped instead of being read
        /// from child text.
        /// </summary>
        private static AppSettingsSection ReadAppSettings(XmlNode dataSourceConfig)
        {
            AppSettingsSection section = new AppSettingsSection();
            string value;
            foreach (XmlElement dataSourceItemConfig in dataSourceConfig.SelectNodes("add").Cast<XmlElement>())
            {
                if (dataSourceItemConfig.HasAttribute("value"))
                {
                    value = dataSourceItemConfig.Attributes["value"].Value;

                    try
                    {
                        value = torsatra.Common.Util.EncryptUtil.Decode(value);
                    }
                    catch (Exception e)
                    {
                        SOLDERALog.SOLDERALogger.DEFAULT.Debug("Decode falied, using the original value now.", e);
                    }

                    section.Settings.Add(dataSourceItemConfig.Attributes["key"].Value, value);
                }
            }

            return section;
        }
    }
}
