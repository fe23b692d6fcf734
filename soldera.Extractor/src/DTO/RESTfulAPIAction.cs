/*
 * Generic RESTful API step section. FactorAPITaskDTO puts an anonymous object into the task's
 * Source, carrying Uri, UserName and Password unchanged plus a delegate to
 * RESTfulAPITaskBussiness.FactorConfig.
 */
using System.Xml.Serialization;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using torsatra.Common.DTO.Jober.DataSource;

namespace soldera.Extractor.DTO
{
    public class RESTfulAPIAction : ConfigObj
    {
        [XmlAttribute]
        public string Uri;
        [XmlAttribute]
        public string UserName;
        [XmlAttribute]
        public string Password;

        public APITaskDTO FactorAPITaskDTO()
        {
            var normTaskParameter = new APITaskDTO ();

            {// TaskDTO
                // The explicit delegate cast is required because a method group cannot be the
                // value of an anonymous-type member. Unlike the ILMT path, the credentials here do
                // not go through Read.
                normTaskParameter.Source = new { Uri, UserName, Password, FactorConfig = (System.Func<IBussinessService, string, APITaskDTO, System.Func<string, string>,
                    PuzzleTransformConfig>)RESTfulAPITask.RESTfulAPITaskBussiness.FactorConfig};
            }

            return normTaskParameter;
        }
    }
}
