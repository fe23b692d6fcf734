/*
 * Converts gzip-compressed input files into CSV output. Each source is opened as a decompressing
 * stream and wrapped in a caller-built reader, and the sources, reader factory, local writer and
 * handlers are passed to CrossFireTetris.Encounter2Lines. The first overload settles where the
 * file list comes from and delegates to the second. The second records every opened reader with
 * its two streams and disposes them all in a finally block, whether the conversion finishes or
 * throws. Source and write handlers come from the caller or, when those are null, from scripts
 * looked up on the connection.
 */
#region using

using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.StatementUp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        static Action vw;
        #region XSF to CSV

        /// <summary>
        /// XSF-2-CSV
        /// </summary>
        public static void XSF2CSV(string connString, string inputFolder, string[] inputFiles //#1
            , string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig
            , Func<Stream, string, IAtomFlowReader> factorFlowReader
            , int outGoingRowCountInBatch = 1000, int outGoingRowTiggerByShapeSize = 10000, int outGoingFileCountInBatch = 20, ParallelOptions inputParallelOptions = null, ParallelOptions outputParallelOptions = null
            , int? inputFetchSize = default(int?)
            , Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandler = null, Func<CrossFireTetris.FactorSourceAction, CrossFireTetris.FactorSourceAction> getSourceAction = null)
        {
            // The list is wrapped in a lambda so it is only read when the second overload runs; a
            // null inputFiles means every *.xsf file directly inside inputFolder.
            XSF2CSV(connString, () =>
                inputFiles == null ? Directory.GetFiles(inputFolder, "*.xsf") : inputFiles, outputFolder
                , factorConfig, puzzleConfig, factorFlowReader
                , outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions
                , inputFetchSize
                , getWriteHandler, getSourceAction);
        }

        public static void XSF2CSV(string connString, Func<string[]> factorURIs //#2
            , string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig
            , Func<Stream, string, IAtomFlowReader> factorFlowReader
            , int outGoingRowCountInBatch, int outGoingRowTiggerByShapeSize, int outGoingFileCountInBatch, ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions
            , int? inputFetchSize
            , Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandler, Func<CrossFireTetris.FactorSourceAction, CrossFireTetris.FactorSourceAction> getSourceAction)
        {
            // The init object built from both parallel option sets is what GetConnection later
            // uses to open the connection.
            var factorInit = ConnectionHelper.FactorInitConnection(inputParallelOptions, outputParallelOptions);

            //----aggregate cluster
            var disposables = new List<Tuple<IAtomFlowReader, GZipStream, FileStream>>();
            // Each call opens the file read-only but with FileShare.ReadWrite, so it opens even
            // while another handle has it open for writing; the caller's factory then gets the
            // gzip stream and the path.
            Func<string, IAtomFlowReader> factorReader = src =>
            {
                var fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var gz = new GZipStream(fs, CompressionMode.Decompress);
                var reader = factorFlowReader(gz, src);
                var driverE = new DriverElves(reader);
                // Injection happens only when the reader accepts it and has no Drivee of its own
                // yet; the injected helper wraps the raw FileStream, not the decompressed stream.
                if (reader is IDriverInject)
                    if (!(reader is IDriver) || (reader as IDriver).Drivee == null)
                    {
                        var elves = new DriverElves(fs);
                        (reader as IDriverInject).Inject(elves);
                    }
                if (reader is IExtrusable)
                    ObjectAccessor.PickExtrusable(reader as IExtrusable);
                // The list is shared by every reader opened for this run, so additions are locked
                // in case readers are created on several threads.
                lock (disposables)
                {
                    disposables.Add(Tuple.Create(reader, gz, fs));
                }
                return reader;
            };
            // Disposes in the order each entry was added: the reader first if it is IDisposable,
            // then the gzip stream, then the file; clearing the list makes a second Dispose do
            // nothing.
            DisposableAction cluster = new DisposableAction(() =>
            {
                lock (disposables)
                {
                    foreach (var d in disposables)
                    {
                        var disposableReader = d.Item1 as IDisposable;
                        if (disposableReader != null)
                            disposableReader.Dispose();
                        d.Item2.Dispose();
                        d.Item3.Dispose();
                    }
                    disposables.Clear();
                }
            });
            try
            {
                var connection = ConnectionHelper.GetConnection(connString, factorInit);

                // With inputFetchSize set, only the first N URIs are kept; for example 50 files
                // with a fetch size of 20 yields 20, and a size above the count keeps them all.
                var _factorURIs = new Func<string[]>(() =>
                {
                    var uris = factorURIs();
                    if (!inputFetchSize.HasValue)
                        return uris;
                    lock (uris)
                    {
                        uris = uris.Take(inputFetchSize.Value).ToArray();
                    }
                    return uris;
                });
                // The list is resolved once, so the converter and the GetSourceAction script both
                // see the same snapshot.
                var sources = _factorURIs();
                Func<string[]> provideFactorURIs = () => sources;

                var writer = CsvTetris.FactorLocalWriter(outputFolder);

                Func<string, PuzzleBoxShapeSource, Func<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>> factorReadFunc;
                factorReadFunc = (src, shapeSource) => CrossDataflow.FactorReader(src, shapeSource, factorReader);

                // The chosen wrapper receives the default CrossDataflow.FactorSourceAction, and
                // the action it returns is invoked with the configured path separator.
                CrossFireTetris.Encounter2Lines<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>(
                    provideFactorURIs, writer
                    , factorReadFunc
                    , (getSourceAction ?? ConnectionHelper.GetScriptHandler<CrossFireTetris.FactorSourceAction, string[]>(connection, "GetSourceAction", sources))(CrossDataflow.FactorSourceAction)(puzzleConfig.PathSeparator)
                    , factorConfig, puzzleConfig, outGoingRowCountInBatch
                    , outGoingRowTiggerByShapeSize
                    , outGoingFileCountInBatch
                    , inputParallelOptions, outputParallelOptions, CsvTetris.FormatCsvRow
                    , getWriteHandler ?? ConnectionHelper.GetScriptHandler<CrossFireTetris.FactorWriteHandeler>(connection, "GetWriteHandler"));
            }
            finally
            {
                // Readers are opened lazily during the conversion, so they are closed only here,
                // after Encounter2Lines returns or throws.
                cluster.Dispose();
            }
        }

        #endregion
    }
}
