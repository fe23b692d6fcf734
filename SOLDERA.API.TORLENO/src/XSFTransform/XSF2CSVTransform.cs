/*
 * Converts XSF inputs to CSV by turning a deserialized PuzzleTransformConfig into the arguments of
 * XmlTetris.XSF2CSV. Transform first registers named script delegates. It then converts the
 * schema, defers the mapping conversion, parses the batch and fetch settings, and supplies a
 * reader factory that wraps each input stream's XML reader with start and finish logging. Failures
 * while creating or advancing a reader go through FactorXSFException, which copies the offending
 * file aside, records it and wraps the error. The nested test class runs the whole path against a
 * case folder beside the assembly.
 */
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.XSFxml2TableCSV;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    public class XSF2CSVTransform
    {
        public IDictionary<string, ShapeDirector> ShapeDirectorMap = new Dictionary<string, ShapeDirector>();
        public IDictionary<string, RowDirector> RowDirectorMap = new Dictionary<string, RowDirector>();

        public static class XSF2CSVTransformUnitTest1
        {
            /// <summary>
            /// This and the next factory return new empty maps, so the test run has no shape or row
            /// directors.
            /// </summary>
            public static IDictionary<string, ShapeDirector> FactorShapeDirectorMap()
            {
                var shapeDirectorMap = new Dictionary<string, ShapeDirector>();

                return shapeDirectorMap;
            }

            public static IDictionary<string, RowDirector> FactorRowDirectorMap()
            {
                var rowDirectorMap = new Dictionary<string, RowDirector>();

                return rowDirectorMap;
            }


            /// <summary>
            /// Location is the assembly file's own path, so appending ..\ resolves to its
            /// containing folder when the path is used. The backslash separators assume Windows
            /// paths.
            /// </summary>
            private static string GetCasePath()
            {
                // http://stackoverflow.com/questions/202303/what-is-the-difference-between-codebase-and-location-in-net-assemblies
                string assemPath = Assembly.GetExecutingAssembly().Location;

                return Path.Combine(Path.Combine(assemPath, "..\\"), "SOLDERA.API.TORLENO\\XSFTransform\\XmlTetrisTestCases");
            }

            public static void CreateNewFolder(string path)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            /// <summary>
            /// Loads PuzzleConfig.xml from the case folder and points its input and output folders
            /// there. It then runs Transform with empty director maps and with no cancellation
            /// source or extension settings.
            /// </summary>
            public static void Test_Transform_Test_TORLENOExtractor_Full_TransformConfig()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();

                var casePath = GetCasePath();
                CreateNewFolder(Path.Combine(casePath, "outputFolder_csv"));

                var deserializer = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (var reader = XmlReader.Create(Path.Combine(casePath, "inputFolder\\PuzzleConfig.xml")))
                {
                    var transformConfig = (PuzzleTransformConfig)deserializer.Deserialize(reader);
                    transformConfig.InputFolder = Path.Combine(casePath, "inputFolder_xsf");
                    transformConfig.OutputFolder = Path.Combine(casePath, "outputFolder_csv");

                    XSF2CSVTransform.Transform(transformConfig, shapeDirectorMap, rowDirectorMap, null, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Stores each delegate under a fixed string key in the shared
        /// ScriptConfig.RuntimeObjContext. Transform calls this first, so the entries are in place
        /// before the mapping and scripts are converted.
        /// </summary>
        public static void InitTransform()
        {
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_CheckConnection"] = TORLENOXmlTetris.CheckConnection;
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_GetWriteHandler"] = TORLENOXmlTetris.GetWriteHandler;
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_GetSourceAction"] = TORLENOXmlTetris.GetSourceAction;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_AddRemoveMASTER"] = TORLENOXmlTetris.TORLENORowDirector_AddRemoveMASTER;
            ScriptConfig.RuntimeObjContext["TORLENOShapeDirector_GS_COMPUTER_SYSTEM"] = TORLENOXmlTetris.TORLENOShapeDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_PROCESSOR"] = TORLENOXmlTetris.TORLENORowDirector_GS_PROCESSOR;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_COMPUTER_SYSTEM"] = TORLENOXmlTetris.TORLENORowDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS"] = TORLENOXmlTetris.TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS;
            ScriptConfig.RuntimeObjContext["TORLENOShapeDirector_EXE_MASTER"] = TORLENOXmlTetris.TORLENOShapeDirector_EXE_MASTER;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_EXE_MASTER"] = TORLENOXmlTetris.TORLENORowDirector_EXE_MASTER;


        }
        #region Factory
        /// <summary>
        /// Builds the exception for a failed input and returns it rather than throwing it. When
        /// PathXSFException is set, the folder is created if needed and src is copied into it under
        /// its own file name, overwriting any earlier copy. Either way, an entry
        /// "src&gt;destination" is added to CollXSFException, with an empty destination when no
        /// folder is set; e.g. in\a.xsf with folder err gives an entry ending in err\a.xsf.
        /// </summary>
        public static Exception FactorXSFException(APIExtensionsDTO apiExtensionsDTO, string src, Exception ex) 
        {
            var desc = string.Format("Stream issue catched, no further operation performed. this document maybe skipped. {0}", src);
            
            //exception file as attachment
            var exDest = string.Empty;
            if (!string.IsNullOrEmpty(apiExtensionsDTO.PathXSFException))
            {
                if (!Directory.Exists(apiExtensionsDTO.PathXSFException))
                {
                    Directory.CreateDirectory(apiExtensionsDTO.PathXSFException);
                }

                exDest = Path.Combine(new DirectoryInfo(apiExtensionsDTO.PathXSFException).FullName, new FileInfo(src).Name);
                File.Copy(src, exDest, true);

                SOLDERALogger.DEFAULT.Info(string.Format("File copied: {0}", exDest));
            }

            //record exceptions
            apiExtensionsDTO.CollXSFException.Add(src + ">" + exDest);

            //return exception
            return new Exception(desc, ex);
        }
        #endregion

        public static void Transform(PuzzleTransformConfig config
            , IDictionary<string, ShapeDirector> shapeDirectorMap
            , IDictionary<string, RowDirector> rowDirectorMap
            , CancellationTokenSource cts
            , APIExtensionsDTO apiExtensionsDTO)
        {
            InitTransform();

            var connection = config.Connection;
            var inputFolder = config.InputFolder;
            var inputFiles = config.InputFiles;
            var outputFolder = config.OutputFolder;

            // Kept as a delegate so the mapping and scripts are converted only when XSF2CSV
            // invokes it, after InitTransform has registered the script names. The schema on the
            // next line is converted immediately.
            Func<AbstractCollider.TableClusterConfig> funcTransformer = () => ColliderTransform.TableClusterConfig.ToOptConfig(config.Mapping, shapeDirectorMap, rowDirectorMap, config.Scripts);
            var puzzleConfig = ColliderTransform.PuzzleConfig.ToOptConfig(config.Schema);
            // Called with each input stream and its source path. src is used for logging and by
            // FactorXSFException for the file copy, so it must name the file itself.
            Func<Stream, string, IAtomFlowReader> funcReaderProvider =
                (Stream stream, string src) =>
                {
                    Func<Stream, OpenBehaviorFlowReader> funcFactor = (xmlstream)=>
                    {
                        try
                        {
                            return new OpenBehaviorFlowReader(new XmlFlowReader(XmlReader.Create(xmlstream)));
                        }
                        catch (Exception ex)
                        {
                            throw XSF2CSVTransform.FactorXSFException(apiExtensionsDTO, src, ex);
                        }
                    };

                    var reader = funcFactor(stream);

                    // Declared inside the provider, so each reader has its own flag and logs its
                    // start once, on its first advance.
                    bool isStartFile = true;
                    // The original advance function is captured before FuncForward is replaced;
                    // calling reader.FuncForward inside the wrapper would call the wrapper itself
                    // and recurse.
                    var readerForward = reader.FuncForward;
                    reader.FuncForward = () =>
                    {

                        try
                        {
                            if (isStartFile)
                            {
                                SOLDERALogger.DEFAULT.Info(string.Format("Start Read Stream. {0}", src));
                                isStartFile = false;
                            }

                            var isRoute = readerForward();
                            // False from the underlying reader means the stream is exhausted,
                            // which is logged and then passed through unchanged.
                            if (isRoute==false)
                            {
                                SOLDERALogger.DEFAULT.Info(string.Format("Finish Read Stream. {0}", src));
                            }
                            return isRoute; 
                        }
                        catch (Exception ex)
                        {
                            // Errors while advancing are wrapped by FactorXSFException, so the
                            // file is copied aside and recorded before the exception propagates.
                            throw XSF2CSVTransform.FactorXSFException(apiExtensionsDTO, src, ex);
                        }                        
                    };

                    return reader;
                };

            // The three batch settings must be integer strings; int.Parse throws on null or
            // non-numeric text before any input is read.
            var outgoingRowCountInBatch = int.Parse(config.OutGoingRowCountInBatch);
            var outgoingTriggerByShapeSize = int.Parse(config.OutGoingRowTiggerByShapeSize);
            var outgoingFileCountInBatch = int.Parse(config.OutGoingFileCountInBatch);

            var inputParallelOptions = StatementUp.SuggestionsHelper.RecommendParallelOptions(config.InputParallelOptions, config.InputParallelOptions_EXPRESS, cts);
            var outputParallelOptions = StatementUp.SuggestionsHelper.RecommendParallelOptions(config.OutputParallelOptions, config.OutputParallelOptions_EXPRESS, cts);

            // An empty or missing InputFetchSize passes null, leaving the fetch size unset; any
            // other value must parse as an integer.
            int? inputFetchSize = string.IsNullOrEmpty(config.InputFetchSize) ? default(int?) : int.Parse(config.InputFetchSize);



            XmlTetris.XSF2CSV(connection,
                inputFolder, inputFiles,
                outputFolder,
                funcTransformer,
                puzzleConfig,
                funcReaderProvider,
                outgoingRowCountInBatch,
                outgoingTriggerByShapeSize,
                outgoingFileCountInBatch,
                inputParallelOptions,
                outputParallelOptions,
                inputFetchSize,
                null,
                null);
        }


    }
}
