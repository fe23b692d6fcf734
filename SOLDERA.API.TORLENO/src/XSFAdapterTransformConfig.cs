/*
 * Defines the XSF transform's settings: an XML-serializable config that adds four text templates
 * to the base adapter config, plus a default instance. Each template is held in a string field the
 * serializer ignores and travels through a paired XmlNode property under the template's own
 * element name. On write, the getter builds the node with EncodingHelper.FactorCDATANode from the
 * current string; on read, the setter copies the node's Value back into the field. The default
 * maps source element names to adapter keys and names the route and type maps that
 * XSFAdapterTransform builds under the same keys.
 */
using System.Xml.Serialization;
using System.Xml;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO;

namespace SOLDERA.API.TORLENO
{
    [System.Serializable]
    public class XSFAdapterTransformConfig : AdapterTransformConfig
    {
        /// <summary>
        /// can not serialize the template content directly, deligate this task to HostIdCmdTemplateNode which is in type XmlNode
        /// </summary>
        [XmlIgnore]
        public string HostIdCmdTemplate;
        /// <summary>
        /// Ignored by the serializer like HostIdCmdTemplate; it is written through
        /// ApplicationCmdTemplateNode and goes, together with ApplicationXmlTemplate, to the
        /// appdata adapters.
        /// </summary>
        [XmlIgnore]
        public string ApplicationCmdTemplate;
        /// <summary>
        /// Ignored by the serializer; it is written through ApplicationXmlTemplateNode.
        /// </summary>
        [XmlIgnore]
        public string ApplicationXmlTemplate;
        /// <summary>
        /// Ignored by the serializer; it is written through ReleaseIdCmdTemplateNode and goes to
        /// the used adapters.
        /// </summary>
        [XmlIgnore]
        public string ReleaseIdCmdTemplate;


        /// <summary>
        /// The element name equals the field's name, so the XML reads as HostIdCmdTemplate even
        /// though the field itself is ignored.
        /// </summary>
        [XmlElement("HostIdCmdTemplate")]
        public XmlNode HostIdCmdTemplateNode
        {
            get
            {
                // A node is built from the current string on every read, so a change to the field
                // shows up in the next serialization.
                return EncodingHelper.FactorCDATANode(this.HostIdCmdTemplate);
            }
            set
            {
                // Only the node's Value is kept; the element name comes from the attribute.
                this.HostIdCmdTemplate = value.Value;
            }
        }
        /// <summary>
        /// Same pairing as HostIdCmdTemplateNode, for ApplicationCmdTemplate.
        /// </summary>
        [XmlElement("ApplicationCmdTemplate")]
        public XmlNode ApplicationCmdTemplateNode
        {
            get
            {
                return EncodingHelper.FactorCDATANode(this.ApplicationCmdTemplate);
            }
            set
            {
                this.ApplicationCmdTemplate = value.Value;
            }
        }
        /// <summary>
        /// Same pairing, for ApplicationXmlTemplate.
        /// </summary>
        [XmlElement("ApplicationXmlTemplate")]
        public XmlNode ApplicationXmlTemplateNode
        {
            get
            {
                return EncodingHelper.FactorCDATANode(this.ApplicationXmlTemplate);
            }
            set
            {
                this.ApplicationXmlTemplate = value.Value;
            }
        }
        /// <summary>
        /// Same pairing, for ReleaseIdCmdTemplate.
        /// </summary>
        [XmlElement("ReleaseIdCmdTemplate")]
        public XmlNode ReleaseIdCmdTemplateNode
        {
            get
            {
                return EncodingHelper.FactorCDATANode(this.ReleaseIdCmdTemplate);
            }
            set
            {
                this.ReleaseIdCmdTemplate = value.Value;
            }
        }
    }

    /// <summary>
    /// Holds the settings Transform uses when it gets no config text; its Routes and Types values
    /// match the keys of XSFAdapterTransform's route and type maps.
    /// </summary>
    [System.Serializable]
    public class NormAdapterTransformConfig
    {
        /// <summary>
        /// Default config, built anew on each read: templates stay null, and the filedata,
        /// storedfiles, partialapp and recogconfig elements are skipped together with everything
        /// inside them.
        /// </summary>
        public static XSFAdapterTransformConfig NormDocAdapterTransformConfig_General => new XSFAdapterTransformConfig
        {
            HostIdCmdTemplate = null,
            ApplicationCmdTemplate = null,
            ApplicationXmlTemplate = null,
            ReleaseIdCmdTemplate = null,

            DocumentConfig = new DocAdapterTransformConfig()
            {
                TransParallelOptions = "Auto",
                TransParallelOptions_EXPRESS = "1",
                Mapping = new DocAdapterConfig
                {
                    Routes = "XSF_STREAMAdapterMapByRoute",
                    Types = "XSF_STREAMAdapterMapByType",
                    Names = new System.Collections.Generic.List<NameAdapterConfig> {
                        new NameAdapterConfig{
                            // Each entry pairs a source element name with an adapter key. The
                            // XSF_STREAM keys and OverwriteRecordElement2SourceStatusAdapter are
                            // among those that FactorAdapterPointerMap builds, so renaming a key
                            // on one side needs the same change on the other.
                            Source = "xml",
                            Adapter =  "XSF_STREAMDocumentAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "hwAssetTag",
                            Adapter = "OverwriteRecordElement2SourceStatusAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "applicationdata",
                            Adapter = "XSF_STREAMAppdataAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "filedata",
                            Adapter = "SkipElementAndInnerAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "storedfiles",
                            Adapter = "SkipElementAndInnerAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "partialapp",
                            Adapter = "SkipElementAndInnerAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "recogconfig",
                            Adapter = "SkipElementAndInnerAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "application",
                            Adapter =  "XSF_STREAMApplicationAdapter"
                        },
                        new NameAdapterConfig{
                            Source = "used",
                            Adapter = "XSF_STREAMUsedAdapter"
                        }
                    }}
            }
        };
    }
}
