/*
 * XSF step section. Its string attributes are turned into an APITaskDTO whose XSFFileSource
 * carries the input and output folders, the rules and the batch size as an int.
 */
using SOLDERA.Common.API;
using torsatra.Common.DTO.Jober.DataSource;
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
    public class XSFAction : ConfigObj
    {
        [XmlAttribute]
        public string Rules;
        [XmlAttribute]
        public string BatchSize;
        [XmlAttribute]
        public string XSFIn;
        [XmlAttribute]
        public string XSFOut;

        [XmlIgnore]
        public int BatchSizeValue
        {
            // int.Parse turns "500" into 500 but throws on a missing attribute (null) or on text
            // such as "" or "abc". FactorAPITaskDTO reads this property, so it fails in those
            // cases.
            get { return int.Parse(BatchSize); }
            set { BatchSize = value.ToString(); }
        }

        public APITaskDTO FactorAPITaskDTO()
        {
            return new APITaskDTO
                       {
                           Source = new XSFFileSource
                                        {
                                            InFolder = XSFIn,
                                            OutFolder = XSFOut,
                                            BatchSize = BatchSizeValue,
                                            Rules = Rules
                                        }
                       };
        }
    }
}
