/*
 * Reads an XML transform config file, applies macro replacement to its text and parses it with
 * NormTaskBussiness.ReadConfigWithConnection. Connection details come from the task's source,
 * which is passed as it is or reshaped into ApiIn-named properties.
 */
using SOLDERA.API.TORLENO;
using SOLDERA.API.ILMT;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.NormTransform;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml;

namespace soldera.Extractor.RESTfulAPITask
{
    public class RESTfulAPITaskBussiness
    {
        public static PuzzleTransformConfig FactorConfig(IBussinessService bussinessService, string apiPuzzleConfig, APITaskDTO apiTaskDTO, Func<string, string> replaceConfigMacro)
        {
            // Path.Combine with a single argument returns it unchanged.
            var source = File.ReadAllText(Path.Combine(apiPuzzleConfig));
            source = replaceConfigMacro(source);
            var reader = XmlReader.Create(new StringReader(source));
            try
            {
                // File sources are passed through as they are. Any other source is copied into an
                // anonymous object whose ApiIn names match the ones used in APISourceStreamBase.
                return NormTaskBussiness.ReadConfigWithConnection(bussinessService, reader, apiTaskDTO, (apiTaskDTO.Source is XSFFileSource) ? (dynamic)apiTaskDTO.Source : new
                {
                    ApiInUri = ((dynamic)apiTaskDTO.Source).Uri,
                    ApiInUserName = ((dynamic)apiTaskDTO.Source).UserName,
                    ApiInPassword = ((dynamic)apiTaskDTO.Source).Password
                });
            }
            finally
            {
                // Runs even when parsing throws, so the reader is always disposed.
                if (reader != null)
                ((IDisposable)reader).Dispose();
            }
        }
    }
}
