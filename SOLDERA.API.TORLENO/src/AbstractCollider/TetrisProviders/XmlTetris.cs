/*
 * Converts XML files to CSV by forwarding to CrossDataflow.CompileCSV and filling in defaults for
 * any optional parts left null. The input list falls back to every "*.xml" file directly in
 * inputFolder. The flow reader falls back to an XmlFlowReader over a read-only file stream. The
 * write handler falls back to passing the default handler through unchanged. Batch sizes, parallel
 * options and fetch size are passed on as given.
 */
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using System;
using System.Threading.Tasks;
using System.Xml;

namespace SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders
{
    public static class XmlTetris
    {
        public static void XML2CSV(string inputFolder, string[] inputFiles, string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig, int outGoingRowCountInBatch = 1000, int outGoingRowTiggerByShapeSize = 10000, int outGoingFileCountInBatch = 20, ParallelOptions inputParallelOptions = null, ParallelOptions outputParallelOptions = null, int? inputFetchSize = null, Func<string, Tuple<IAtomFlowReader, IDisposable[]>> factorFlowReader = null, Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandeler = null)
        {
            CrossDataflow.CompileCSV(
                () => inputFiles ?? System.IO.Directory.GetFiles(inputFolder, "*.xml")
                , outputFolder
                , factorConfig
                , puzzleConfig
                , outGoingRowCountInBatch: outGoingRowCountInBatch
                , outGoingRowTiggerByShapeSize: outGoingRowTiggerByShapeSize
                , outGoingFileCountInBatch: outGoingFileCountInBatch
                , inputParallelOptions: inputParallelOptions
                , outputParallelOptions: outputParallelOptions
                , inputFetchSize: inputFetchSize
                , factorFlowReader: factorFlowReader ?? (src =>
                {
                    // FileShare.ReadWrite lets other processes keep the file open for writing. The
                    // stream is returned as a disposable beside the reader so it can be released
                    // after reading.
                    var fileStream = new System.IO.FileStream(src, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    return new Tuple<IAtomFlowReader, IDisposable[]>(new XmlFlowReader(System.Xml.XmlReader.Create(fileStream)), new IDisposable[] { fileStream });
                })
                , getWriteHandeler: getWriteHandeler ?? (rowHandelerDefault => rowHandelerDefault)
                );
        }

    }
}
