/*
 * Builds an ILMT API task from the attributes inherited from StdRESTfulAPIAction. Uri and AuthType
 * are copied as written. UserName, Password and AuthKey each pass through Read, which uses the
 * decoded text when decoding gives a non-empty result and otherwise keeps the raw value.
 */
using SOLDERA.Common.API;
using torsatra.Common.DTO.Jober.DataSource;

namespace soldera.Extractor.DTO
{
    public class ILMTRESTfulAPIAction : StdRESTfulAPIAction
    {
        public APITaskDTO FactorAPITaskDTO()
        {
            var normTaskParameter = new APITaskDTO ();

            {// TaskDTO
                var aPISourceILMT = new APISourceILMT ();

                {// Source
                    aPISourceILMT.Url = Uri;

                    aPISourceILMT.Username = Read( UserName );
                    aPISourceILMT.Pwd = Read( Password );

                    aPISourceILMT.ApiInAuthType = AuthType;
                    aPISourceILMT.ApiInKey = Read( AuthKey );

                    normTaskParameter.Source = aPISourceILMT;
                }
            }

            return normTaskParameter;
        }
    }
}
