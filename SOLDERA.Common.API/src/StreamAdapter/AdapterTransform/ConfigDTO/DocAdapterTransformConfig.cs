/*
 * Root transform settings read through XmlSerializer: folders, parallelism and fetch values kept
 * as raw strings, the input file list, and the nested mapping section.
 */
using System.Xml;
using System.Xml.Serialization;
namespace SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO {
    public class DocAdapterTransformConfig
    {
        [ XmlAttribute ]
        public string InputFolder;
        [ XmlAttribute ]
        public string OutputFolder;
        [ XmlAttribute ]
        public string TransParallelOptions;
        [ XmlAttribute ]
        public string InputFetchSize;
        [ XmlAttribute ]
        public string TransParallelOptions_EXPRESS;

        /// <summary>
        /// With no attribute, XmlSerializer handles this public array as a nested element, not as
        /// an attribute.
        /// </summary>
        public string[] InputFiles;

        [ XmlElement ]
        public DocAdapterConfig Mapping = new DocAdapterConfig();
    }
}
