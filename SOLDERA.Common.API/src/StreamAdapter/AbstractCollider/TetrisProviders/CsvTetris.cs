/*
 * CSV helpers and an XML-to-CSV entry point. XML2CSV hands all the work to
 * CrossDataflow.CompileCSV and fills in defaults: the input list, a per-file XML reader and an
 * identity write handler.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider.TetrisProviders
{
    public static class CsvTetris
    {
        public static string FormatCsvRow(string[] texts)
        {
            // Null becomes empty, inner quotes are doubled and each field is quoted; for example
            // ["a\"b", null] gives "a""b","".
            return string.Join(",",texts.Select(text=>(text??"")).Select(text=>text.Replace("\"","\"\"")).Select(
                text=>string.Format("\"{0}\"",text)));
        }
        public static Func<string, TextWriter> FactorLocalWriter(string folder)
        {
            // Each call creates or overwrites name.csv in the folder.
            return name => File.CreateText(Path.Combine(folder, string.Format("{0}{1}",name,".csv")));
        }

    }

    public static class XmlTetris
    {
        public static void XML2CSV(string inputFolder, string[] inputFiles, string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig, int outGoingRowCountInBatch = 1000, int outGoingRowTiggerByShapeSize = 10000, int outGoingFileCountInBatch = 20, ParallelOptions inputParallelOptions = null, ParallelOptions outputParallelOptions = null, int? inputFetchSize = null, Func<string,Tuple<SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.IAtomFlowReader,IDisposable[]>> factorFlowReader = null, Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandler = null)
        {
            // With no file list, every .xml file in the input folder is read; the lookup runs only
            // when CompileCSV invokes the delegate.
            CrossDataflow.CompileCSV(() => inputFiles??Directory.GetFiles(inputFolder, "*.xml"), outputFolder, factorConfig, puzzleConfig, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions,inputFetchSize, factorFlowReader??(src=>
                {
                    // FileShare.ReadWrite lets the file stay open for reading while other
                    // processes write to it; the stream is handed back in the disposables array
                    // next to its reader.
                    var fileStream = new FileStream(src, FileMode.Open, FileAccess.Read,
                                                FileShare.ReadWrite);
                    return new Tuple<SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.IAtomFlowReader, IDisposable[]>(
                        new SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders.XmlFlowReader(
                            System.Xml.XmlReader.Create(fileStream)), new IDisposable[]{fileStream});
                }),getWriteHandler??(rowHandelerDefault=>rowHandelerDefault));
        }
        
    }
}
