/*
 * Runs the XML adapter transform over compressed files as an ITransform. It reads an
 * AdapterTransformConfig from XML text, or falls back to the general norm config when no text is
 * given. It then overwrites the folder, file, parallelism and fetch-size settings from the
 * arguments. The built-in adapters from FactorAdapterPointerMap are merged with the instance's
 * three public maps, and instance entries replace built-ins with the same key. Everything is then
 * passed to DocAdapterTransform.GZipTransform.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;
using SOLDERA.Common.API.StreamAdapter.XmlModification;
using static SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;

namespace SOLDERA.Common.API.StreamAdapter.StreamTransform
{
    public class XmlAdapterTransform : ITransform
    {
        #region has a

        /// <summary>
        /// Named adapters added by the caller. They are merged over the built-in adapters on each
        /// Transform call and can replace one by using the same key.
        /// </summary>
        public IDictionary<string, NodeAdapter> AdapterPointerMap = new Dictionary<string, NodeAdapter>();
        /// <summary>
        /// Route tables keyed by name. DocAdapterTransform looks up config.Mapping.Routes in the
        /// merged map, so that name must be present here.
        /// </summary>
        public IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> AdapterByRoutesMap = new Dictionary<string, IDictionary<Func<string, bool>, NodeAdapter>>();
        /// <summary>
        /// Type tables keyed by name. The merged map must contain the name in config.Mapping.Types.
        /// </summary>
        public IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> AdapterByTypesMap = new Dictionary<string, IDictionary<XmlNodeType, NodeAdapter>>();

        #endregion

        #region Methods

        public virtual void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null, string transformConfig = null, PuzzleTransformConfig transformConfigObject = null, string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = null, CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            var xmlAdapterTransformConfig = default(AdapterTransformConfig);
            // With no config text, a fresh copy of the general config is used, so the assignments
            // below do not carry over to later calls.
            if (!string.IsNullOrEmpty(transformConfig))
            {
                using (StringReader stringReader = new StringReader(transformConfig))
                {
                    var xmlSerializer = new XmlSerializer(typeof(AdapterTransformConfig));
                    // Malformed XML, or XML that does not match AdapterTransformConfig, makes
                    // Deserialize throw InvalidOperationException.
                    xmlAdapterTransformConfig = (AdapterTransformConfig)xmlSerializer.Deserialize(stringReader);
                }
            }
            else
            {
                xmlAdapterTransformConfig = NormAdapterTransformConfig.NormDocAdapterTransformConfig_General;
            }

            // These three are assigned even when the arguments are null. Config values for folders
            // and files are therefore always replaced by the arguments.
            xmlAdapterTransformConfig.DocumentConfig.InputFolder = inputFolder;
            xmlAdapterTransformConfig.DocumentConfig.InputFiles = inputFiles;
            xmlAdapterTransformConfig.DocumentConfig.OutputFolder = outputFolder;
            // The input parallel options argument overrides the transform's parallel options when
            // it is given.
            xmlAdapterTransformConfig.DocumentConfig.TransParallelOptions = inputParallelOptions ?? xmlAdapterTransformConfig.DocumentConfig.TransParallelOptions;
            // A fetch size of 50 is stored as "50", and DocAdapterTransform parses it back with
            // int.Parse. Null keeps the configured value.
            xmlAdapterTransformConfig.DocumentConfig.InputFetchSize = inputFetchSize != null ? inputFetchSize.Value.ToString() : xmlAdapterTransformConfig.DocumentConfig.InputFetchSize;

            // Copied into a Dictionary so the merge below can assign by key.
            var adapterPointerMap = FactorAdapterPointerMap().ToDictionary(item => item.Key, item => item.Value);
            var adapterByRoutesMap = new Dictionary<string, IDictionary<Func<string, bool>, NodeAdapter>>();
            var adapterByTypesMap = new Dictionary<string, IDictionary<XmlNodeType, NodeAdapter>>();

            #region Factor with API Input
            // All is used as a loop. Each lambda returns true so every entry is visited, and
            // assigning by indexer adds new keys or replaces existing ones.
            AdapterPointerMap.All(item => { adapterPointerMap[item.Key] = item.Value; return true; });
            AdapterByRoutesMap.All(item => { adapterByRoutesMap[item.Key] = item.Value; return true; });
            AdapterByTypesMap.All(item => { adapterByTypesMap[item.Key] = item.Value; return true; });
            #endregion

            // Null reader and writer settings factories are passed on to GZIP2GZIP.
            DocAdapterTransform.GZipTransform(xmlAdapterTransformConfig.DocumentConfig, null, null, adapterPointerMap, adapterByRoutesMap, adapterByTypesMap, apiExtensionsDTO);
        }
        /// <summary>
        /// Builds a new dictionary of four built-in adapters on each call. Callers can therefore
        /// change the result without affecting later calls.
        /// </summary>
        public static IDictionary<string, NodeAdapter> FactorAdapterPointerMap()
        {
            return new Dictionary<string, NodeAdapter>
            {
              {"ReplaceElementNameAdapter", SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.ReplaceElementNameAdapter},
              {"SkipElementAndInnerAdapter", SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.SkipElementAndInnerAdapter},
              {"ReplaceElementTextAdapter", SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.ReplaceElementTextAdapter},
              {"ReplaceElementTextWithStatusAdapter", SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter.ReplaceElementTextWithStatusAdapter},
            };
        }
        #endregion
    }
}
