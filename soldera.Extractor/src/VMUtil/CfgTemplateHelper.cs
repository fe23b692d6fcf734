/*
 * Holds private XML helpers: one parses a string into its root element, and one turns escaped
 * CDATA delimiters back into literal ones.
 */
using System;

using System.Xml;

using SOLDERALog;


namespace soldera.Extractor.VMUtil
{
    public class CfgTemplateHelper
    {
        private static XmlElement XmlToElement(string xml)
        {
            // Null or empty input returns null instead of reaching LoadXml, which would throw.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            XmlElement xmlElement = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                xmlElement = doc.DocumentElement;
            }
            catch(Exception e)
            {
                // The failing text is logged before rethrowing, so the caller still sees the
                // original exception.
                SOLDERALogger.DEFAULT.Error("Read xml as XML Element failed ", e);
                SOLDERALogger.DEFAULT.ErrorFormat(" xml={0} ", xml);
                throw;
            }            
            return xmlElement;
        }
       
        private static string EncodingCDATA(string xmlCode)
        {
            // Only the backslash-prefixed entity forms are replaced, e.g. \&lt;![CDATA[x]]\&gt;
            // becomes <![CDATA[x]]>; a plain &lt;![CDATA[ is left unchanged.
            xmlCode = xmlCode.Replace("\\&lt;![CDATA[", "<![CDATA[");
            xmlCode = xmlCode.Replace("]]\\&gt;", "]]>");

            return xmlCode;
        }
    }
}
