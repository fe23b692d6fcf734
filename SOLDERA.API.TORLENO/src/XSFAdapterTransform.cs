/*
 * Runs a gzip document transform over XML input, picking adapters for elements by name, by route
 * or by node type. Transform starts from the default settings or from XML config text and applies
 * the call's folder, file, parallelism and fetch-size arguments on top. It then assembles three
 * adapter maps: named adapters built from the config's four templates and the three callbacks, the
 * route and type maps from FileAdapter, and the AdapterPointerMap, AdapterByRoutesMap and
 * AdapterByTypesMap entries, which override them. The callback fields are read when Transform
 * runs, so a later assignment does not reach adapters already built.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using SOLDERA.Common.API.StreamAdapter.NormTransform.FileTransform;
using SOLDERA.Common.API.StreamAdapter.StreamTransform;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using static SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;

namespace SOLDERA.API.TORLENO
{
    public class XSFAdapterTransform : XmlAdapterTransform
    {
        /// <summary>
        /// Handed, with HostIdCmdTemplate, to both document adapters.
        /// </summary>
        public Func<string, string, string> GetHostIdValue;
        /// <summary>
        /// Handed, with the application command and XML templates, to both appdata adapters.
        /// </summary>
        public Func<string, string, DataTable> GetAppDataTable;
        /// <summary>
        /// Handed, with ReleaseIdCmdTemplate, to both used adapters.
        /// </summary>
        public Func<string, DataTable> GetReleaseIdValue;
        /// <summary>
        /// Each call runs the factories anew, so the adapters carry the templates of the config in
        /// use for that Transform call.
        /// </summary>
        private static IDictionary<string, NodeAdapter> FactorAdapterPointerMap(
            string hostIdCmdTemplate,
            string applicationCmdTemplate,
            string applicationXmlTemplate,
            string releaseIdCmdTemplate,

            Func<string, string, string> getHostIdValue,
            Func<string, string, DataTable> getAppDataTable,
            Func<string, DataTable> getReleaseIdValue)
        {
            // The XSF_STREAM and TORLENO names map to separately built adapters with the same
            // templates and callbacks, so a config can reference either prefix.
            return new Dictionary<string, NodeAdapter>
            {
                { "OverwriteRecordElement2SourceStatusAdapter", OverwriteRecordElement2SourceStatusAdapter },

                { "XSF_STREAMDocumentAdapter", XSFAdapter.FactorXSF_STREAMDocumentAdapter(hostIdCmdTemplate, getHostIdValue) },
                { "XSF_STREAMAppdataAdapter", XSFAdapter.FactorXSF_STREAMAppdataAdapter(applicationCmdTemplate, applicationXmlTemplate, getAppDataTable) },
                { "XSF_STREAMApplicationAdapter",  XSFAdapter.XSF_STREAMApplicationAdapter},
                { "XSF_STREAMUsedAdapter",  XSFAdapter.FactorXSF_STREAMUsedAdapter(releaseIdCmdTemplate, getReleaseIdValue) },

                { "TORLENODocumentAdapter", XSFAdapter.FactorXSF_STREAMDocumentAdapter(hostIdCmdTemplate, getHostIdValue) },
                { "TORLENOAppdataAdapter", XSFAdapter.FactorXSF_STREAMAppdataAdapter(applicationCmdTemplate, applicationXmlTemplate, getAppDataTable) },
                { "TORLENOApplicationAdapter",  XSFAdapter.XSF_STREAMApplicationAdapter},
                { "TORLENOUsedAdapter",  XSFAdapter.FactorXSF_STREAMUsedAdapter(releaseIdCmdTemplate, getReleaseIdValue) }
            };
        }

        /// <summary>
        /// The key matches the Routes value in the default mapping config.
        /// </summary>
        private static IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> FactorAdapterByRoutesMap()
        {
            return new Dictionary<string, IDictionary<Func<string, bool>, NodeAdapter>>
            {
                 { "XSF_STREAMAdapterMapByRoute", FileAdapter.STREAMAdapterMapByRoute }
             };
        }

        /// <summary>
        /// The key matches the Types value in the default mapping config.
        /// </summary>
        private static IDictionary<string, IDictionary<System.Xml.XmlNodeType, NodeAdapter>> FactorAdapterByTypesMap()
        {
            return new Dictionary<string, IDictionary<System.Xml.XmlNodeType, NodeAdapter>>
             {
                 { "XSF_STREAMAdapterMapByType",FileAdapter.STREAMAdapterMapByType }
             };
        }
    

        /// <summary>
        /// Folder and file arguments always replace the configured values, even when null, while
        /// parallel options and fetch size replace them only when given.
        /// </summary>
        public override void Transform(
            string inputFolder = null,
            string[] inputFiles = null,
            string outputFolder = null,
            string transformConfig = null,
            PuzzleTransformConfig transformConfigObject = null,
            string outGoingRowCountInBatch = null,
            string outGoingRowTiggerByShapeSize = null,
            string outGoingFileCountInBatch = null,
            string inputParallelOptions = null,
            string outputParallelOptions = null,
            int? inputFetchSize = null,
            System.Threading.CancellationTokenSource cts = null,
            APIExtensionsDTO apiExtensionsDTO = null)
        {
            // When no config text is given, this is a fresh copy of the default, so the folder,
            // file and fetch-size assignments below do not persist into later calls.
            XSFAdapterTransformConfig nadc = NormAdapterTransformConfig.NormDocAdapterTransformConfig_General;

            // Non-empty config text replaces the default wholesale rather than merging with it, so
            // that XML must carry its own DocumentConfig and mapping.
            if (!string.IsNullOrEmpty(transformConfig))
            {
                var xsr = new XmlSerializer(typeof(XSFAdapterTransformConfig));
                using (var reader = new StringReader(transformConfig))
                {
                    // Malformed XML, or XML that does not match the type, makes Deserialize throw
                    // InvalidOperationException, which leaves Transform.
                    nadc = (XSFAdapterTransformConfig)xsr.Deserialize(reader);
                }
            }
            nadc.DocumentConfig.InputFolder = inputFolder;
            nadc.DocumentConfig.InputFiles = inputFiles;
            nadc.DocumentConfig.OutputFolder = outputFolder;
            // The input parallel options argument overrides TransParallelOptions; null keeps the
            // configured value, e.g. "Auto".
            nadc.DocumentConfig.TransParallelOptions = inputParallelOptions ?? nadc.DocumentConfig.TransParallelOptions;

            // A given fetch size is stored as text, so 500 becomes "500"; null keeps the
            // configured string.
            nadc.DocumentConfig.InputFetchSize = (inputFetchSize == null) ? nadc.DocumentConfig.InputFetchSize : inputFetchSize.Value.ToString();
            // The templates are read from nadc after any deserialization, so the adapters get the
            // configured templates. ToDictionary throws ArgumentException if the parameterless
            // overload returns a key that is also built here.
            var adapterPointerMap = FactorAdapterPointerMap()
                .Concat(FactorAdapterPointerMap(
                    nadc.HostIdCmdTemplate, nadc.ApplicationCmdTemplate,
                    nadc.ApplicationXmlTemplate, nadc.ReleaseIdCmdTemplate,
                    this.GetHostIdValue, this.GetAppDataTable, this.GetReleaseIdValue
                    )).ToDictionary(item => item.Key, item => item.Value);
            var adapterByRoutesMap = FactorAdapterByRoutesMap();
            var adapterByTypesMap = FactorAdapterByTypesMap();

            // All serves only to visit every entry: the lambda always returns true, so nothing
            // stops the walk. An entry whose key already exists overwrites the local one, so these
            // maps win on duplicate keys.
            AdapterPointerMap.All(item =>
            {
                adapterPointerMap[item.Key] = item.Value;
                return true;
            });
            // Same overwrite rule for route maps: a key matching XSF_STREAMAdapterMapByRoute
            // replaces FileAdapter's map.
            AdapterByRoutesMap.All(item =>
            {
                adapterByRoutesMap[item.Key] = item.Value;
                return true;
            });
            // Same overwrite rule for type maps.
            AdapterByTypesMap.All(item =>
            {
                adapterByTypesMap[item.Key] = item.Value;
                return true;
            });

            // Runs only after all three maps are complete; the key strings in the default mapping,
            // such as XSF_STREAMDocumentAdapter and XSF_STREAMAdapterMapByType, match keys of
            // these maps.
            DocAdapterTransform.GZipTransform(
                nadc.DocumentConfig,
                FileAdapter.FactorXmlReaderSettings,
                FileAdapter.FactorXmlWriterSettings,
                adapterPointerMap,
                adapterByRoutesMap,
                adapterByTypesMap,
                apiExtensionsDTO);
        }
    }
}
