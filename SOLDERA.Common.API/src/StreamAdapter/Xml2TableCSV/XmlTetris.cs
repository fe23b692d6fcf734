/*
 * Converts a set of compressed input files into CSV output through
 * CrossFireTetris.Encounter2Lines. The first overload turns a folder or an explicit file list into
 * a URI factory. The second overload sets up a connection and a reader factory that opens each
 * file as a decompressing stream and records the file stream, gzip stream and reader. It also
 * defines a release action that disposes everything recorded when the using block is left. Sources
 * are fetched once and may be limited by inputFetchSize. The source action and write handler come
 * from the caller or from connection scripts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using SOLDERA.Common.API.StreamAdapter;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.TetrisProviders;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.CrossFireTetris;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System.Dynamic;
using System.IO;
using System;
using Microsoft.SqlServer.Server;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBox;
using System.Linq.Expressions;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;


namespace SOLDERA.Common.API.StreamAdapter.Xml2TableCSV
{
    public static class XmlTetris
    {
        #region Methods
        /// <summary>
        /// A null inputFiles means every file in inputFolder ("*.*", top level only). The folder is
        /// listed only when the URI factory is called, not when this overload runs.
        /// </summary>
        public static void GZip2CSV(string connString, string inputFolder, string[] inputFiles, string outputFolder, Func<AbstractCollider.TableClusterConfig> factorConfig, AbstractCollider.PuzzleConfig puzzleConfig, Func<Stream, String, IAtomFlowReader> factorFlowReader, int outGoingRowCountInBatch = 1000, int outGoingRowTiggerByShapeSize = 10000, int outGoingFileCountInBatch = 20, ParallelOptions inputParallelOptions = null, ParallelOptions outputParallelOptions = null, int? inputFetchSize = null, Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandler = null, Func<FactorSourceAction, FactorSourceAction> getSourceAction = null)
        {
            GZip2CSV(connString, () => 
            {
                return inputFiles == null ? Directory.GetFiles(inputFolder, "*.*") : inputFiles;
            }, outputFolder, factorConfig, puzzleConfig, factorFlowReader, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions, inputFetchSize, getWriteHandler, getSourceAction);
        }
        public static void GZip2CSV(string connString, Func<string[]> factorURIs, string outputFolder, Func<AbstractCollider.TableClusterConfig> factorConfig, AbstractCollider.PuzzleConfig puzzleConfig, Func<Stream, String, IAtomFlowReader> factorFlowReader, int outGoingRowCountInBatch, int outGoingRowTiggerByShapeSize, int outGoingFileCountInBatch, ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions, int? inputFetchSize, Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandler, Func<FactorSourceAction, FactorSourceAction> getSourceAction)
        {
            // The release delegate returned here is handed to GetConnection below.
            var releaseConnection = ConnectionHelper.FactorInitConnection(inputParallelOptions, outputParallelOptions);
            // Shared by every call of factorReader and by the release action, so every access
            // takes a lock on the list.
            var disposables = new List<Tuple<IAtomFlowReader, GZipStream, FileStream>>();
            Func<String, IAtomFlowReader> factorReader = (string src) =>
            {
                // FileShare.ReadWrite lets the file be opened while other handles read or write
                // it.
                var readStream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var gZipStream = new GZipStream(readStream, CompressionMode.Decompress);

                var flowReader = factorFlowReader(gZipStream, src);
                {
                    new DriverElves(flowReader);
                }
                // A reader that accepts injection but has no drivee yet gets a DriverElves built
                // over the gzip stream, with the file stream injected into it.
                if (flowReader is IDriverInject)
                {
                    if (!(flowReader is IDriver) || ((IDriver)flowReader).Drivee == null)
                    {
                        var driverElves = new DriverElves(gZipStream);
                        ((IDriverInject)driverElves).Inject(readStream);

                        ((IDriverInject)flowReader).Inject(driverElves);
                    }
                }

                if (flowReader is IExtrusable)
                {
                    ObjectAccessor.PickExtrusable((IExtrusable)flowReader);
                }

                // Recorded before the reader is returned, so the release action disposes the
                // reader and its streams even if reading later fails.
                lock (disposables)
                    disposables.Add(Tuple.Create(flowReader, gZipStream, readStream));
                return flowReader;
            };
            Action releaseApplication =
                () =>
                {
                    lock (disposables)
                    {
                        // The loop runs over a snapshot taken under the lock.
                        foreach (var tuple in disposables.ToArray())
                        {
                            if (tuple != null)
                            {
                                // Disposes in the order file stream, gzip stream, reader. Each
                                // call has its own try, so one failure is logged and the remaining
                                // objects are still disposed.
                                foreach (var disposable in new IDisposable[] { tuple.Item3, tuple.Item2, tuple.Item1 })
                                {
                                    try
                                    {
                                        if (disposable != null)
                                        {
                                            disposable.Dispose();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SOLDERALog.SOLDERALogger.DEFAULT.Warn("Dispose resource failed. ", ex);
                                    }
                                }
                            }
                        }
                    }
                    GC.Collect();
                };
            // The using block makes releaseApplication run when the block exits, including when
            // Encounter2Lines throws.
            using (var disposableAction = new DisposableAction(releaseApplication))
            {
                    var connection = ConnectionHelper.GetConnection(connString, releaseConnection);
                // With inputFetchSize set, only the first N URIs are taken. For example, 5 files
                // with a size of 2 yield the first 2, and a size of 0 yields an empty array.
                // Without a size, the factory's array is returned as is.
                Func<string[]> fetchURIs = () => 
                {
                    var fetchedURIs = default(string[]);
                    var uris = factorURIs();
                    if (inputFetchSize != null)
                    {
                        lock (uris)
                        {
                            fetchedURIs = uris.Take(inputFetchSize.Value).ToArray();
                        }
                    }
                    else
                    {
                        return uris;
                    }
                    return fetchedURIs;
                };
                // Fetched once, so factorSources hands back the same array on every call.
                var sources = fetchURIs();

                Func<string[]> factorSources = () => 
                    {
                        return sources;
                    };

                Func<string, TextWriter> factorWriter = CsvTetris.FactorLocalWriter(outputFolder);

                Func<string, PuzzleBoxShapeSource, Func<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>> setSourceIteratorHandlerFactor = (string src, PuzzleBoxShapeSource shapeSource) =>
                {
                    return CrossDataflow.FactorReader(src, shapeSource, factorReader);
                };

                // When getSourceAction is null, the "GetSourceAction" script handler is loaded
                // from the connection with the sources as argument. The handler chosen wraps
                // CrossDataflow.FactorSourceAction and is then applied to the path separator. A
                // null getWriteHandler is likewise replaced by the "GetWriteHandler" script
                // handler.
                AbstractCollider.CrossFireTetris.Encounter2Lines<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>(factorSources
                    , factorWriter, setSourceIteratorHandlerFactor, (getSourceAction ?? ConnectionHelper.GetScriptHandler<FactorSourceAction, string[]>(connection, "GetSourceAction", sources))(new FactorSourceAction(CrossDataflow.FactorSourceAction))(puzzleConfig.PathSeparator), factorConfig, puzzleConfig, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions, new Func<string[], string>(CsvTetris.FormatCsvRow), getWriteHandler == null ? ConnectionHelper.GetScriptHandler<FactorWriteHandeler>(connection, "GetWriteHandler") : getWriteHandler);


            }
        }
        #endregion
    }
}
