/*
 * Builds the inputs for one XML adapter pass and hands them all to XmlAdapter.GZIP2GZIP. The
 * config's name mappings become an expression map, which FactorAdapterMap resolves against the
 * pointer map into per-name adapters. The route and type adapter tables are picked from the
 * supplied maps by the names in config.Mapping. A new empty SourceStatus dictionary is created on
 * every call, so status is not shared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SOLDERA.Common.API.StreamAdapter.AdapterTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.Xml2TableCSV;
using SOLDERA.Common.API.StreamAdapter.XmlModification;
using static SOLDERA.Common.API.StreamAdapter.XmlModification.XmlAdapter;

namespace SOLDERA.Common.API.StreamAdapter.StreamTransform
{
    public class DocAdapterTransform
    {
        #region Methods and Has a API 01

        public static void GZipTransform(AdapterTransform.ConfigDTO.DocAdapterTransformConfig config, Func<XmlReaderSettings> factorXmlReaderSettings, Func<XmlWriterSettings> factorXmlWriterSettings, IDictionary<string, NodeAdapter> adapterPointerMap, IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> adapterByRoutesMap, IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> adapterByTypesMap, APIExtensionsDTO apiExtensionsDTO)
        {
            var expressionMap = DocAdapterConfig.ToOptDictionary(config.Mapping.Names);
            var nameMapAdapter = XmlAdapter.FactorAdapterMap(expressionMap, adapterPointerMap);
            ParallelOptions parallelOptions = config.TransParallelOptions.RecommendParallelOptions(config.TransParallelOptions_EXPRESS);
            // The route and type maps are read with the indexer, so they must hold the keys named
            // by config.Mapping.Routes and config.Mapping.Types. An empty or null InputFetchSize
            // passes null. Text that is not an integer makes int.Parse throw FormatException.
            XmlAdapter.GZIP2GZIP(config.InputFolder, config.InputFiles, config.OutputFolder, factorXmlReaderSettings, factorXmlWriterSettings, new AdapterOperand { SourceStatus = new Dictionary<string, Object>(), ExpressionMap = expressionMap }, nameMapAdapter, adapterByRoutesMap[config.Mapping.Routes], adapterByTypesMap[config.Mapping.Types], parallelOptions, !string.IsNullOrEmpty(config.InputFetchSize) ? (int?)int.Parse(config.InputFetchSize) : null, apiExtensionsDTO);
        }

        #endregion
    }
}
