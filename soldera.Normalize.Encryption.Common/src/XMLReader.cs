/// <summary>
/// Class to load XML file
/// </summary>

using System.Xml;

namespace soldera.Normalize.Encryption.Common
{
    /// <summary>
    /// A simple method to load XML file
    /// </summary>
    public class XMLReader
    {
        /// <summary>
        /// Keep the xml here
        /// </summary>
        private static XmlDocument xml = new XmlDocument();

        /// <summary>
        /// Meark the xml has been loaded
        /// </summary>
        private static bool loaded = false;

        /// <summary>
        /// The xml path
        /// </summary>
        private static string xmlPath;

        /// <summary>
        /// load the xml to XmlDocument object
        /// </summary>
        /// <param name="filePath"></param>
        public void Load(string filePath)
        {
            // The state is static, so every XMLReader shares one document; loading another path
            // replaces it for all instances. Reloading the same path is skipped even if the file
            // changed.
            if (!loaded || xmlPath != filePath)
            {
                // A null resolver keeps Load from fetching external DTDs or entities.
                xml.XmlResolver = null;
                xml.Load(filePath);
                loaded = true;
                xmlPath = filePath;
            }
        }

        /// <summary>
        /// Method for get nodes
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNodeList SelectNodes(string xPath)
        {
            // Before any Load the document is empty, so this returns an empty list and
            // SelectSingleNode returns null.
            return xml.SelectNodes(xPath);
        }

        /// <summary>
        /// Method for get single node
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNode SelectSingleNode(string xPath)
        {
            return xml.SelectSingleNode(xPath);
        }
    }
}
