/*
 * Runs an XML-to-CSV conversion of compressed input files described by a PuzzleTransformConfig,
 * and passes the work to XmlTetris.GZip2CSV. It parses the config's numeric strings, builds the
 * puzzle config and a factory for table configs, and supplies a reader factory. Each reader from
 * that factory wraps its forward and scope-value delegates, so read errors go through
 * FactorStreamException. That method records the failing source, may copy it aside, and wraps the
 * error. Every reader created in one GZipTransform call shares the same APIExtensionsDTO, so
 * CollInputException gathers entries across all files.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.CrossFireTetris;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBox;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.TetrisProviders;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System;
using System.Xml;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.Xml2TableCSV;
using log4net;
using System.IO;

namespace SOLDERA.Common.API.StreamAdapter.StreamTransform
{
    public class GZip2CSVTransform
    {
        /// <summary>
        /// Returns the exception rather than throwing it, so callers write "throw
        /// FactorStreamException(...)". When PathInputException is set, the folder is created if
        /// missing and the source is copied into it, overwriting a file of the same name. The entry
        /// added is "source&gt;copy". For example, src "in/a.gz" and folder "err" give
        /// "in/a.gz&gt;{full path of err}/a.gz". With no folder the part after "&gt;" is empty.
        /// apiExtensionsDTO must not be null.
        /// </summary>
        public static Exception FactorStreamException(APIExtensionsDTO apiExtensionsDTO, string src, Exception innerException)
        {
            var srcPathInput = "";
            if (!string.IsNullOrEmpty(apiExtensionsDTO.PathInputException))
            {
                if (!Directory.Exists(apiExtensionsDTO.PathInputException))
                {
                    Directory.CreateDirectory(apiExtensionsDTO.PathInputException);
                }
                srcPathInput = Path.Combine(new DirectoryInfo(apiExtensionsDTO.PathInputException).FullName, new FileInfo(src).Name);
                SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("Copying {0} to {1}.", src, apiExtensionsDTO.PathInputException);
                File.Copy(src, srcPathInput, true);
            }
            apiExtensionsDTO.CollInputException.Add(src + ">" + srcPathInput);
            return new Exception(string.Format("Stream issue catched, no further operation performed. this document maybe skipped. {0}", src), innerException);
        }
        #region Methods

        public static void GZipTransform(PuzzleTransformConfig config, IDictionary<string, ShapeDirector> shapeDirectorMap, IDictionary<string, RowDirector> rowDirectorMap, CancellationTokenSource cts, APIExtensionsDTO apiExtensionsDTO)
        {
            string connectionRef = config.Connection;
            string inputFolder = config.InputFolder;
            string[] inputFiles = config.InputFiles;
            string outputFolder = config.OutputFolder;
            // A delegate rather than a value, so each call builds a fresh TableClusterConfig from
            // the mapping, directors and scripts.
            Func<AbstractCollider.TableClusterConfig> factorConfig = () =>
                {
                    return ColliderTransform.TableClusterConfig.ToOptConfig(config.Mapping, shapeDirectorMap, rowDirectorMap, config.Scripts);
                };
            AbstractCollider.PuzzleConfig puzzleConfig = ColliderTransform.PuzzleConfig.ToOptConfig(config.Schema);
            Func<Stream, String, IAtomFlowReader> factorFlowReader = (Stream stream, string src) =>
            {
                OpenBehaviorFlowReader flowReader;
                // A failure while creating the XmlReader or its wrappers is reported through
                // FactorStreamException with the source path.
                try
                {
                    flowReader = new OpenBehaviorFlowReader(new AbstractCollider.AbstractAtom.ReadProviders.XmlFlowReader(XmlReader.Create(stream)));
                }
                catch (Exception ex)
                {
                    throw FactorStreamException(apiExtensionsDTO, src,ex);
                }
                {
                    // Captured per reader, so "Start Read Stream" is logged once, on the first
                    // forward call for that source.
                    bool isStartFile = true;
                    // The original delegate is kept before it is replaced. The wrapper calls this
                    // copy; reading flowReader.FuncForward inside the lambda instead would call
                    // the wrapper itself without end.
                    var funcForward = flowReader.FuncForward;
                    flowReader.FuncForward =
                        () =>
                        {
                             try
                            {
                                if (isStartFile)
                                {
                                    SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Start Read Stream. {0}", src));

                                    isStartFile = false;
                                }
                                // The inner delegate returns false at the end of the stream. The
                                // wrapper logs "Finish" at that point and returns the inner result
                                // unchanged.
                                var retFinished = !funcForward();
                                if (retFinished)
                                {
                                    SOLDERALog.SOLDERALogger.DEFAULT.Info(string.Format("Finish Read Stream. {0}", src));
                                }
                                return !retFinished;
                            }
                            catch(Exception ex)
                            {
                                throw FactorStreamException(apiExtensionsDTO, src, ex);
                            }
                        };
                }
                {
                    // Same wrapping as for FuncForward: the original delegate is captured first,
                    // and its errors are turned into a stream exception for this source.
                    var funcScopeValue = flowReader.FuncScopeValue;
                    flowReader.FuncScopeValue =
                        () => 
                        {
                            try
                            {
                                var value = funcScopeValue();
                                return value;
                            }
                             catch(Exception ex)
                            {
                                throw FactorStreamException(apiExtensionsDTO,src,ex);
                            }
                        };
                }
                return flowReader;
            };
            // These three settings are required. A null value makes int.Parse throw
            // ArgumentNullException, and non-numeric text makes it throw FormatException.
            int outGoingRowCountInBatch = int.Parse(config.OutGoingRowCountInBatch);
            int outGoingRowTiggerByShapeSize = int.Parse(config.OutGoingRowTiggerByShapeSize);
            int outGoingFileCountInBatch = int.Parse(config.OutGoingFileCountInBatch);
            // The same CancellationTokenSource is given to both the input and output option sets.
            ParallelOptions inputParallelOptions = config.InputParallelOptions.RecommendParallelOptions(config.InputParallelOptions_EXPRESS, cts);
            ParallelOptions outputParallelOptions = config.OutputParallelOptions.RecommendParallelOptions(config.OutputParallelOptions_EXPRESS, cts);

            Xml2TableCSV.XmlTetris.GZip2CSV(connectionRef, inputFolder, inputFiles, outputFolder, factorConfig, puzzleConfig, factorFlowReader, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions, !string.IsNullOrEmpty(config.InputFetchSize) ? (int?)int.Parse(config.InputFetchSize) : null);
        }

        #endregion
    }
}
