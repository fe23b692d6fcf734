/*
 * Runs one document transformation described by a DocAdapterTransformConfig. Transform turns the
 * config's Names into a source-to-adapter dictionary, which it passes with a caller-supplied
 * name-to-adapter registry to XmlAdapter.FactorAdapterMap. It then picks one route table and one
 * node-type table by the names in Mapping.Routes and Mapping.Types, and hands everything to
 * XmlAdapter.XSF2XSF with the folders and files. Every name the config uses must already be a key
 * in the caller's registries. The nested test class builds small registries and runs Transform on
 * a config deserialized from a case folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;
using System.Reflection;
using System.IO;

using SOLDERA.Logging;
using SOLDERA.API.TORLENO.XSFxmlModification;
using SOLDERA.API.TORLENO.XSFHelper;
using NodeAdapter = SOLDERA.API.TORLENO.XSFxmlModification.XmlAdapter.NodeAdapter;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    /// <summary>
    /// Mapping section of the transform config, read and written by XmlSerializer; Routes and Types
    /// are lookup keys into the caller's route and node-type registries, not adapters themselves.
    /// </summary>
    public class DocAdapterConfig
    {
        /// <summary>
        /// Keys by Source and keeps the Adapter text unchanged; ToDictionary throws
        /// ArgumentException when two entries share a Source, and an empty list yields an empty
        /// dictionary.
        /// </summary>
        public static IDictionary<string, string> ToOptDictionary(IList<NameAdapterConfig> names)
        {
            return names.ToDictionary(item => item.Source, item => item.Adapter);
        }


        [XmlAttribute("Routes")]   public string Routes;
        [XmlAttribute("Types")]    public string Types;

        [XmlArray("Names")] public List<NameAdapterConfig> Names = new List<NameAdapterConfig>();
    }

    public class DocAdapterTransform
    {
        public IDictionary<string, NodeAdapter> AdapterPointerMap = new Dictionary<string, NodeAdapter>();
        public IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> AdapterByRoutesMap = new Dictionary<string, IDictionary<Func<string, bool>, NodeAdapter>>();
        public IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> AdapterByTypesMap = new Dictionary<string, IDictionary<XmlNodeType, NodeAdapter>>();


        public static void Transform(DocAdapterTransformConfig config,
                                     Func<System.Xml.XmlReaderSettings> factorXmlReaderSettings,
                                     Func<System.Xml.XmlWriterSettings> factorXmlWriterSettings,
                                     IDictionary<string, NodeAdapter> adapterPointerMap,
                                     IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> adapterByRoutesMap,
                                     IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> adapterByTypesMap)
        {
            // Built once and used twice, as FactorAdapterMap input and as the operand's
            // ExpressionMap, so both see the same Source-to-Adapter text.
            var OptDictionary = DocAdapterConfig.ToOptDictionary(config.Mapping.Names);
            var adapterMapOpt = XmlAdapter.FactorAdapterMap(OptDictionary, adapterPointerMap);


            // Each call gets a fresh, empty SourceStatus dictionary. The indexers throw
            // KeyNotFoundException when Mapping.Routes or Mapping.Types is not a registry key, and
            // ArgumentNullException when either is null. An empty or missing InputFetchSize passes
            // null; otherwise "500" gives 500, while "abc" makes int.Parse throw FormatException
            // before XSF2XSF is called.
            XmlAdapter.XSF2XSF(config.InputFolder, config.InputFiles, config.OutputFolder,
                               factorXmlReaderSettings,
                               factorXmlWriterSettings,
                               new AdapterOperand()
                               {
                                   SourceStatus = new Dictionary<string, object>(),
                                   ExpressionMap = OptDictionary,
                               },
                               adapterMapOpt,
                               adapterByRoutesMap[config.Mapping.Routes],
                               adapterByTypesMap[config.Mapping.Types],
                               transFunctionalParallelOptions: SOLDERA.API.TORLENO.StatementUp.SuggestionsHelper.RecommendParallelOptions(config.TransParallelOptions, config.TransParallelOptions_EXPRESS, null),
                               fetchMultiRecordSize: string.IsNullOrEmpty(config.InputFetchSize) ? (int?)null : int.Parse(config.InputFetchSize));
        }


        /// <summary>
        /// Hand-run checks with no test attributes: they build registries in code and drive
        /// Transform against files in a case folder beside the assembly.
        /// </summary>
        public static class DocAdapterTransformUnitTest1
        {
            /// <summary>
            /// FactorAdapterPointerMap
            /// FactorAdapterByRoutesMap
            /// FactorAdapterByTypesMap
            /// 
            /// does not have some mocked data in case.
            /// manually update them if necessary.
            /// </summary>
            public static IDictionary<string, NodeAdapter> FactorAdapterPointerMap()
            {
                // Keys match the adapter names that Test_TransformConfig puts first in its Adapter
                // strings, such as SkipElementAndInnerAdapter.
                return new Dictionary<string, NodeAdapter>()
                {
                    { "ReplaceElementNameAdapter", XmlAdapter.ReplaceElementNameAdapter },
                    { "SkipElementAndInnerAdapter", XmlAdapter.SkipElementAndInnerAdapter },
                    { "ReplaceElementTextAdapter", XmlAdapter.ReplaceElementTextAdapter },
                    { "ReplaceElementTextWithStatusAdapter", XmlAdapter.ReplaceElementTextWithStatusAdapter },
                    { "TestDocumentAdapter", XmlAdapter.XmlAdapterUnitTest1.TestDocumentAdapter },
                    { "TestReplaceApplicationdataAdapter", XmlAdapter.XmlAdapterUnitTest1.TestReplaceApplicationdataAdapter },
                };
            }
            /// <summary>
            /// The single key equals Test_TransformConfig's Mapping.Routes value, so Transform's
            /// lookup by that name succeeds.
            /// </summary>
            public static IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> FactorAdapterByRoutesMap()
            {
                return new Dictionary<string, IDictionary<Func<string, bool>, NodeAdapter>>()
                {
                    { "TestAdapterByRoutes", XmlAdapter.XmlAdapterUnitTest1.Test_AdapterMapByFunc },
                };
            }
            /// <summary>
            /// Likewise for Mapping.Types: the key must match the config text exactly.
            /// </summary>
            public static IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> FactorAdapterByTypesMap()
            {
                return new Dictionary<string, IDictionary<XmlNodeType, NodeAdapter>>()
                {
                    { "TestAdapterByTypes", XmlAdapter.XmlAdapterUnitTest1.Test_AdapterMapByType },
                };
            }



            private static string GetCasePath()
            {
                var path = Assembly.GetExecutingAssembly().Location;
                // Location is the assembly file itself, so "..\" steps from the file to its
                // folder: C:\bin\Lib.dll yields
                // C:\bin\Lib.dll\..\SOLDERA.API.TORLENO\XSFTransform\XmlAdapterTestCases, which
                // resolves under C:\bin.
                return Path.Combine(Path.Combine(path, "..\\"), "SOLDERA.API.TORLENO\\XSFTransform\\XmlAdapterTestCases");
            }
            public static void CreateNewFolder(string path)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            /// <summary>
            /// replace baseline file & case and test
            /// </summary>
            public static void Test_Transform_Test_Baseline_TransformConfig()
            {
                var adapterPointerMap = FactorAdapterPointerMap();
                var adapterByRoutesMap = FactorAdapterByRoutesMap();
                var adapterByTypesMap = FactorAdapterByTypesMap();
                var caseFolder = GetCasePath();

                CreateNewFolder(Path.Combine(caseFolder, "outputFolder_xsf"));

                var serializer = new XmlSerializer(typeof(DocAdapterTransformConfig));
                // Reads inputFolder\AdapterConfig.xml, while the serializer test writes
                // outputFolder\AdapterConfig.xml, so the baseline config must be placed in
                // inputFolder separately.
                using (var reader = XmlReader.Create(Path.Combine(caseFolder, "inputFolder\\AdapterConfig.xml")))
                {
                    var transformConfig = (DocAdapterTransformConfig)serializer.Deserialize(reader);
                    // The file's own folder paths are replaced by case-relative ones; InputFiles
                    // and Mapping still come from the file, and null settings factories go
                    // straight through to XSF2XSF.
                    transformConfig.InputFolder = Path.Combine(caseFolder, "inputFolder_xsf");
                    transformConfig.OutputFolder = Path.Combine(caseFolder, "outputFolder_xsf");
                    Transform(transformConfig, null, null, adapterPointerMap, adapterByRoutesMap, adapterByTypesMap);
                }
            }
        }
    }
}
