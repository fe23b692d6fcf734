/*
 * Converts XML read from a folder or a REST connection into CSV through XmlTetris.RESTful2CSV,
 * driven by a PuzzleTransformConfig. Transform optionally empties an exception folder, converts
 * the schema config, parses the string batch settings, resolves parallel options for input and
 * output, and passes all of these, plus a factory for the table mapping, to RESTful2CSV. The
 * nested tests load a config XML from a case folder found by climbing to bin. They point its input
 * at a local folder, a download folder or a connection string, and then call Transform. One test
 * instead lists computer IDs from a REST listing and saves each record as its own XML file in
 * parallel.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading.Tasks;

using System.IO;
using System.Threading;
using System.Collections.Concurrent;
using System.Net;
using System.Xml;
using System.Xml.XPath;

using SOLDERA.API.TORLENO.AbstractCollider;
using bbf = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.StatementUp;
using SOLDERA.API.TORLENO.CASPERxml2TableCSV;

namespace SOLDERA.API.TORLENO.CASPERTransform
{
    public class REST2CSVTransform
    {
        #region Main
        public static void Transform(PuzzleTransformConfig config
            , IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = null
            , IDictionary<string, bbf.RowDirector> rowDirectorMap = null
            , CancellationTokenSource cts = null
            , APIExtensionsDTO apiExtensionsDTO = null
            )
        {
            // Runs only when an exception path is given: the folder is created if absent, and any
            // files in it from an earlier run are deleted. Subfolders are left in place.
            if (apiExtensionsDTO != null && !string.IsNullOrEmpty(apiExtensionsDTO.PathXSFException))
            {
                if (!Directory.Exists(apiExtensionsDTO.PathXSFException))
                    Directory.CreateDirectory(apiExtensionsDTO.PathXSFException);
                foreach (var file in Directory.GetFiles(apiExtensionsDTO.PathXSFException))
                    File.Delete(file);
            }

            var inputFolder = config.InputFolder;
            var inputFiles = config.InputFiles;
            var outputFolder = config.OutputFolder;
            // The mapping is wrapped in a factory rather than converted here, so it is built only
            // when RESTful2CSV invokes the delegate, and each invocation converts config.Mapping
            // with the director maps and scripts anew.
            Func<AbstractCollider.TableClusterConfig> factorTableClusterConfig = () =>
            {
                return ColliderTransform.TableClusterConfig.ToOptConfig(config.Mapping, shapeDirectorMap, rowDirectorMap, config.Scripts);
            };
            AbstractCollider.PuzzleConfig schemaConfig = ColliderTransform.PuzzleConfig.ToOptConfig(config.Schema);
            // int.Parse throws on null or non-numeric text. With the spec-tuning config this
            // yields 10000 rows per batch, a 100000 shape-size trigger and 20 files per batch.
            int outGoingRowCountInBatch = int.Parse(config.OutGoingRowCountInBatch);
            int outGoingRowTiggerByShapeSize = int.Parse(config.OutGoingRowTiggerByShapeSize);
            int outGoingFileCountInBatch = int.Parse(config.OutGoingFileCountInBatch);
            // Input and output options are resolved separately from their own setting and
            // expression pair, and both share the same cancellation source.
            var parallelOptionsInput = SuggestionsHelper.RecommendParallelOptions(config.InputParallelOptions, config.InputParallelOptions_EXPRESS, cts);
            var parallelOptionsOutput = SuggestionsHelper.RecommendParallelOptions(config.OutputParallelOptions, config.OutputParallelOptions_EXPRESS, cts);

            XmlTetris.RESTful2CSV(inputFolder, inputFiles, outputFolder, factorTableClusterConfig, schemaConfig, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, parallelOptionsInput, parallelOptionsOutput
                , !string.IsNullOrEmpty(config.InputFetchSize) ? int.Parse(config.InputFetchSize) : default(int?)
                );
        }
        #endregion

        #region Miscs
        /// <summary>
        /// Instance-level maps, whereas the static Transform takes its maps as parameters.
        /// </summary>
        public IDictionary<string, bbf.ShapeDirector> ShapeDirectorMap = new Dictionary<string, bbf.ShapeDirector>();
        public IDictionary<string, bbf.RowDirector> RowDirectorMap = new Dictionary<string, bbf.RowDirector>();
        #endregion


        #region Test Cases

        public static class REST2CSVTransformUnitTest1
        {
            /// <summary>
            /// Runs macro substitution over raw config text before deserialization, mapping
            /// ColliderAssembly01 to an assembly file name and LogWriteLine01 to null.
            /// </summary>
            public static string ReplaceConfigMacro(string configText)
            {
                return MacroMapHelper.ReplaceConfigMacro(configText, new Dictionary<string, string>()
                {
                    { "ColliderAssembly01", "MsNet4_MOVEUP.Portal20140604.dll"},
                    { "LogWriteLine01", null },
                });
            }

            #region FactorShapeDirectorMap and FactorRowDirectorMap
            /// <summary>
            /// Both factories return empty maps, so the tests run with no shape or row directors
            /// registered.
            /// </summary>
            public static IDictionary<string, bbf.ShapeDirector> FactorShapeDirectorMap()
            {
                return new Dictionary<string, bbf.ShapeDirector>();
            }

            public static IDictionary<string, bbf.RowDirector> FactorRowDirectorMap()
            {
                return new Dictionary<string, bbf.RowDirector>();
            }
            #endregion

            static string GetCasePath()
            {
                var pathBin1 = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Same climb as in CASPERComputersConfig, but the returned case folder lies under
                // ColliderTransform instead of TetrisTransform.
                while (new DirectoryInfo(pathBin1).Name != "bin")
                    pathBin1 = Path.Combine(pathBin1, @"..\");
                return Path.Combine(Path.Combine(pathBin1, @"..\..\"), @"Portal20140604\Lab\ColliderTransform\XmlTetrisTestCases\CASPERXmlTestCases");
            }

            #region Test CASPER Extractor
            /// <summary>
            /// Deserializes the shared config file as it is, with no macro replacement, and runs it
            /// over the single-record local folder.
            /// </summary>
            public static void Test_Transform_Test_CASPERExtractor_TransformConfig()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml")))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    transformConfig.InputFolder = Path.Combine(casePath, @"inputFolder_ComputerID_xml_One");
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            public static void Test_Transform_Test_CASPERExtractor_DownloadIDs()
            {
                string casePath = GetCasePath();
                // Opens the URI with a credentialed WebClient. The XmlReader is created only when
                // fr is true, and is null otherwise. Index 0 of the array holds the WebClient and
                // index 1 the stream, so the caller can read the raw stream and must dispose both
                // itself.
                Func<string, bool, Tuple<XmlReader, IDisposable[]>> factorXmlReader = (src, fr) =>
                {
                    var wc = new WebClient();
                    wc.Credentials = new NetworkCredential() { UserName = "<username>", Password = "<password>" };
                    var stream = wc.OpenRead(src);
                    return new Tuple<XmlReader, IDisposable[]>(fr ? XmlReader.Create(stream) : null, new IDisposable[] { wc, stream });
                };
                string uriComputers = @"https://jamf01.example:8443/JSSResource/computers";

                var xx1 = factorXmlReader(uriComputers, true);
                using (XmlReader input = xx1.Item1)
                {
                    var nav = new XPathDocument(input).CreateNavigator();
                    // Each listed ID yields a pair of its record URI and the bare ID; an id of 42
                    // gives the listing URI followed by /id/42, paired with "42".
                    var tupIDs = nav.Select("computers/computer/id").Cast<XPathNavigator>().
                        Select(id => new Tuple<string, string>(uriComputers + "/id/" + id.Value, id.Value)).ToArray();

                    //HTTP access
                    Parallel.ForEach(tupIDs, uriID =>
                    {
                        // The file name embeds the ID, so each record maps to one file. Files
                        // already on disk are skipped, so a rerun only fetches the records still
                        // missing.
                        string httpFile = Path.Combine(casePath, string.Format("inputFolder_ComputerID_xml_Download\\http_jamf01.example_8443_JSSResource_computers_id_{0}.xml", uriID.Item2));
                        if (!File.Exists(httpFile))
                        {
                            // With fr false there is no XmlReader, and the body is copied as raw
                            // text from the stream at index 1.
                            var xx2 = factorXmlReader(uriID.Item1, false);
                            using (var reader = new StreamReader((Stream)xx2.Item2[1]))
                            {
                                File.WriteAllText(httpFile, reader.ReadToEnd());
                                // Disposes the null reader slot and the WebClient. The stream
                                // itself is closed by the StreamReader's using block.
                                foreach (var x in new IDisposable[] { xx2.Item1, xx2.Item2[0] })
                                    if (x != null)
                                        x.Dispose();
                            }
                        }
                    });
                    // The listing's WebClient and stream are released only after every parallel
                    // download has finished; the listing reader is released by the enclosing
                    // using.
                    foreach (var x in xx1.Item2)
                        if (x != null)
                            x.Dispose();
                }
            }
            #endregion

            #region Test CASPER Extractor Full
            public static void Test_Transform_Test_CASPERExtractor_Full_TransformConfig()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml")))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    // InputFolder receives a connection string rather than a path. It is built
                    // from the service root, credentials, resource path and a script block whose
                    // code compiles to a function that reads the listing and returns one record
                    // URI per computer/id node, using the same XPath as the download test.
                    transformConfig.InputFolder = ConnectionHelper.GetConnectionString(new cb<string, string, string, string, string>(@"https://jamf01.example:8443/", "<username>", "<password>", @"JSSResource/computers", @"
        <ScriptConfig Assemblies=""System.Core.dll,System.Xml.dll,"" Usings=""using System;using System.Linq;"">
          <Code><![CDATA[
new Func<System.Xml.XmlReader, string, string[]>(
(xmlReader, uriComputers) => 
{ 
                        var nav = new System.Xml.XPath.XPathDocument(xmlReader).CreateNavigator();
                        return nav.Select(""computers/computer/id"").Cast<System.Xml.XPath.XPathNavigator>().
                            Select(id => uriComputers + ""/id/"" + id.Value).ToArray();
})
]]></Code>
        </ScriptConfig>
"));
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            public static void Test_Transform_Test_CASPERExtractor_Full_TransformConfig_LocalOne()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                // Unlike the tests above, the config text goes through ReplaceConfigMacro before
                // deserialization, so macro names in the file resolve to the mapped values.
                using (XmlReader reader = XmlReader.Create(new StringReader(ReplaceConfigMacro(File.ReadAllText(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml"))))))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    transformConfig.InputFolder = Path.Combine(casePath, @"inputFolder_ComputerID_xml_One");
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            public static void Test_Transform_Test_CASPERExtractor_Full_TransformConfig_LocalConnOne()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(new StringReader(ReplaceConfigMacro(File.ReadAllText(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml"))))))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    transformConfig.Connection = transformConfig.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                    // Fills an empty Uri property with the local folder path, doubling each
                    // backslash for the quoted string, so C:\cases becomes C:\\cases.
                    transformConfig.Connection = transformConfig.Connection.Replace("\"Uri\":\"\",", string.Format("\"Uri\":\"{0}\",", Path.Combine(casePath, @"inputFolder_ComputerID_xml_One").Replace(@"\", @"\\")));
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv");
                    // Input comes from the patched connection text, not from a folder path.
                    transformConfig.InputFolder = transformConfig.Connection;
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            /// <summary>
            /// Runs over the whole local inputFolder_ComputerID_xml folder instead of the
            /// single-record one.
            /// </summary>
            public static void Test_Transform_Test_CASPERExtractor_Full_TransformConfig_Local50()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml")))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    transformConfig.InputFolder = Path.Combine(casePath, @"inputFolder_ComputerID_xml");
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            public static void Test_Transform_Test_CASPERExtractor_Full_TransformConfig_Local1396()
            {
                IDictionary<string, bbf.ShapeDirector> shapeDirectorMap = FactorShapeDirectorMap();
                IDictionary<string, bbf.RowDirector> rowDirectorMap = FactorRowDirectorMap();
                string casePath = GetCasePath();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(Path.Combine(casePath, @"inputFolder\CASPERComputerIDConfig.xml")))
                {
                    var transformConfig = (PuzzleTransformConfig)serializer.Deserialize(reader);
                    // Reads the folder filled by the download test and writes to its own output
                    // folder, keeping results apart from the other runs.
                    transformConfig.InputFolder = Path.Combine(casePath, @"inputFolder_ComputerID_xml_Download"); ;
                    transformConfig.OutputFolder = Path.Combine(casePath, @"outputFolder_ComputerID_csv1396");
                    REST2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, new CancellationTokenSource());
                }
            }

            #endregion
        }
        #endregion
    }
}
