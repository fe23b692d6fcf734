/*
 * Loads XML from a reader or a string, finds the PuzzleTransformConfig element and deserializes it
 * with XmlSerializer; both public overloads hand the loaded document to one private method that
 * does the search.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;



namespace SOLDERA.Common.API.StreamAdapter.APITransform
{
    static public class PuzzleTransformConfigHelper
    {
        static public ColliderTransform.PuzzleTransformConfig GetPuzzleTransformConfig(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            return GetPuzzleTransformConfig(doc);
        }
        static public ColliderTransform.PuzzleTransformConfig GetPuzzleTransformConfig(string content)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(content);
            return GetPuzzleTransformConfig(doc);
        }
        static private ColliderTransform.PuzzleTransformConfig GetPuzzleTransformConfig(XmlDocument doc)
        {
            // Matching by local name under any configuration element lets a namespace prefix still
            // match; SingleOrDefault throws if more than one element matches.
            var node = doc.SelectNodes("//configuration/*[local-name()='PuzzleTransformConfig']").Cast<XmlElement>().SingleOrDefault();
            if (node == null)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Debug("Can not read the PuzzleTransformConfig from configuration node. config file content:\r\n" + doc.OuterXml + "\r\nReading PuzzleTransformConfig from DocumentElement");
                // Falling back to the root lets a file whose root is the config element itself
                // load as well.
                node = doc.DocumentElement;
            }
            var xsl = new XmlSerializer(typeof(ColliderTransform.PuzzleTransformConfig));
            var cfg = xsl.Deserialize(new StringReader(node.OuterXml)) as ColliderTransform.PuzzleTransformConfig;
            return cfg;
        }
    }
}
