/*
 * Template step section with three string attributes and an IsRunTemplate flag that the
 * constructor sets to false. XmlSerializer keeps that default when the attribute is absent.
 */
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
    public class TemplateAction : ConfigObj
    {
        public TemplateAction()
        {
            IsRunTemplate = false;
        }

        [XmlAttribute]
        public string TemplateConfig;
        [XmlAttribute]
        public string OutputCfg;
        [XmlAttribute]
        public string TemplateParameter;
        [XmlAttribute]
        public bool IsRunTemplate;
    }
}
