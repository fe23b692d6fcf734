/*
 * Runs TORLENOExtractor.InvokeTask over gzip-compressed XML sources built in a temp folder. Each
 * test checks the CSV tables in the zip it writes, and what each rule does to the source files.
 * Folder makes the in and out pair. Xsf writes one source with a chosen modification time. Setup
 * writes two sources, an empty queries file and a config mapping source nodes to the System,
 * EXE_MASTER and Software tables, and returns the XSFAction. Run converts that action to a task
 * DTO and writes xsf.zip beside the config, and ReadCsv reads one table back as lines.
 */
using System;
using System.IO;
using GZipStream = System.IO.Compression.GZipStream;
using CompressionMode = System.IO.Compression.CompressionMode;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using soldera.Extractor.DTO;
using soldera.Extractor.HPUDXSF;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// XSF scan files (gzip XML) through HPUDXSF.TORLENOExtractor.InvokeTask.
    /// </summary>
    public class XsfTests
    {
        /// <summary>
        /// A GUID-named folder under temp, with empty in and out folders, so every test starts from
        /// its own empty input and output.
        /// </summary>
        static string Folder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "in"));
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            return folder;
        }

        /// <summary>
        /// The XML is built by string concatenation with no escaping, so host, guid and apps must
        /// already be well-formed XML.
        /// </summary>
        static void Xsf(string path, string host, string guid, string apps, int minutes)
        {
            using (var gzip = new GZipStream(File.Create(path), CompressionMode.Compress))
            using (var writer = new StreamWriter(gzip))
            {
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<xsf><hardwaredata><hwAssetTag>" + guid + "</hwAssetTag><hwIPHostName>" + host
                    + "</hwIPHostName></hardwaredata><software>" + apps + "</software><filedata><file name=\"WINWORD.EXE\" size=\"10\"/></filedata></xsf>");
            }
            // The sources are taken oldest first, which fixes ResourceID.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(minutes));
        }

        /// <summary>Two XSF files, the puzzle config mapping their nodes to three tables, and the task's XSFAction.</summary>
        static XSFAction Setup(string folder, string rules, string systemScript = "")
        {
            // host1 carries two applications and host2 one, giving three Software rows. Each
            // source holds one WINWORD.EXE file entry.
            Xsf(Path.Combine(folder, "in", "host1.xsf"), "host1", "GUID-1", "<application name=\"Editor\" publisher=\"Acme\" versionid=\"7\"/><application name=\"Viewer\" publisher=\"Acme\" versionid=\"8\"/>", -2);
            Xsf(Path.Combine(folder, "in", "host2.xsf"), "host2", "GUID-2", "<application name=\"Tool\" publisher=\"Beta\" versionid=\"9\"/>", -1);
            // queries.config is an empty Queries element, and its path goes into the HUB01 entry
            // of the connection JSON below.
            File.WriteAllText(Path.Combine(folder, "queries.config"), "<Queries />");
            // The connection settings are JSON inside CDATA. systemScript is spliced into the
            // System table's element ahead of its Fields, and is empty by default.
            // @SrcUriIndex1Based supplies ResourceID. With AdditionChildOf, the expected tables
            // hold one row per application or file element.
            File.WriteAllText(Path.Combine(folder, "xsf.config"), @"<PuzzleTransformConfig OutGoingRowCountInBatch=""1000"" OutGoingRowTiggerByShapeSize=""10000"" OutGoingFileCountInBatch=""20"" InputParallelOptions=""1"" OutputParallelOptions=""1"">
  <Connection><![CDATA[{""Context"":null,""HUB01"":""" + Path.Combine(folder, "queries.config") + @""",""CheckConnection"":""XSF_STREAMCOMPACT_CheckConnection"",""GetWriteHandler"":""XSF_STREAMCOMPACT_GetWriteHandler"",""GetSourceAction"":""XSF_STREAMCOMPACT_GetSourceAction""}]]></Connection>
  <Mapping><Tables>
    <TableMapConfig Name=""System"">" + systemScript + @"<Fields>
      <FieldMapConfig Source=""@SrcUriIndex1Based"" Desire=""ResourceID"" /><FieldMapConfig Source=""hwAssetTag"" Desire=""GUID"" /><FieldMapConfig Source=""hwIPHostName"" Desire=""Name"" /><FieldMapConfig Source="""" Desire=""Origin"" DefaultValue=""XSF"" Required=""1"" />
    </Fields></TableMapConfig>
    <TableMapConfig Name=""EXE_MASTER""><ShapeDirectorScript Name=""EXE_SD"" /><RowDirectorScript Name=""EXE_RD"" /><Fields>
      <FieldMapConfig Source=""@SrcUriIndex1Based"" Desire=""ResourceID"" /><FieldMapConfig Source=""@FileId"" Desire=""FileId"" /><FieldMapConfig Source=""file@name"" Desire=""FileName"" AdditionChildOf=""file"" />
    </Fields></TableMapConfig>
    <TableMapConfig Name=""Software""><Fields>
      <FieldMapConfig Source=""@SrcUriIndex1Based"" Desire=""ResourceID"" /><FieldMapConfig Source=""application@name"" Desire=""DisplayName"" AdditionChildOf=""application"" /><FieldMapConfig Source=""application@publisher"" Desire=""Publisher"" AdditionChildOf=""application"" />
    </Fields></TableMapConfig>
  </Tables></Mapping>
  <Schema CloseChild=""1"" CloseSingleElement=""1"" TrimNameAtPostRead=""1"" TrimValueAtPostRead=""1"" />
  <Scripts><ScriptConfig Name=""EXE_SD""><Code>XSF_STREAMShapeDirector_EXE_MASTER</Code></ScriptConfig><ScriptConfig Name=""EXE_RD""><Code>XSF_STREAMRowDirector_EXE_MASTER</Code></ScriptConfig></Scripts>
</PuzzleTransformConfig>");
            // BatchSize is a string here. The tests use 10, 1 and 0, and rules is one of Update,
            // Move, Delete or None.
            return new XSFAction { Rules = rules, BatchSize = "10", XSFIn = Path.Combine(folder, "in"), XSFOut = Path.Combine(folder, "out") };
        }

        static void Run(string folder, XSFAction action)
        {
            var extractor = new TORLENOExtractor();
            // An empty handler is attached to ExtractorEventHandle. The extractor is also passed
            // as InvokeTask's last argument.
            extractor.ExtractorEventHandle += e => { };
            extractor.InvokeTask(Path.Combine(folder, "xsf.config"), action.FactorAPITaskDTO(), Path.Combine(folder, "xsf.zip"), extractor);
        }

        static string[] ReadCsv(string zip, string entryName)
        {
            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry(entryName))))
            {
                // Strips a leading byte-order mark and splits on either line ending, dropping
                // empty entries, so a trailing newline adds no element.
                return reader.ReadToEnd().Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void UpdateRuleWritesTheTablesIntoTheZipAndTheRewrittenFilesToXsfOut()
        {
            var folder = Folder();

            Run(folder, Setup(folder, "Update"));

            var zip = Path.Combine(folder, "xsf.zip");
            // Origin has no source but a default, though required; EXE_MASTER takes .EXE names in any case.
            Assert.Equal(new[] { "\"ResourceID\",\"GUID\",\"Name\",\"Origin\"", "\"1\",\"GUID-1\",\"host1\",\"XSF\"", "\"2\",\"GUID-2\",\"host2\",\"XSF\"" }, ReadCsv(zip, "System.csv"));
            // Each source has one file, so both rows have FileId 1, one row per source.
            Assert.Equal(new[] { "\"ResourceID\",\"FileId\",\"FileName\"", "\"1\",\"1\",\"WINWORD.EXE\"", "\"2\",\"1\",\"WINWORD.EXE\"" }, ReadCsv(zip, "EXE_MASTER.csv"));
            // Rows follow ResourceID, then the order of the application elements within each
            // source.
            Assert.Equal(new[] { "\"ResourceID\",\"DisplayName\",\"Publisher\"", "\"1\",\"Editor\",\"Acme\"", "\"1\",\"Viewer\",\"Acme\"", "\"2\",\"Tool\",\"Beta\"" }, ReadCsv(zip, "Software.csv"));
            // Rewritten: the old application records and the file data are left out, the rest stays.
            string rewritten;
            // Update writes the rewritten source to out under the same name, still
            // gzip-compressed.
            using (var reader = new StreamReader(new GZipStream(File.OpenRead(Path.Combine(folder, "out", "host1.xsf")), CompressionMode.Decompress)))
                rewritten = reader.ReadToEnd();
            Assert.Contains("<hwAssetTag>GUID-1</hwAssetTag><hwIPHostName>host1</hwIPHostName>", rewritten);
            Assert.DoesNotContain("application", rewritten);
            Assert.DoesNotContain("filedata", rewritten);
            // Update leaves nothing in the in folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "in")));
        }

        [Fact]
        public void InlineScriptWithTheConfigMacrosCompilesAgainstTheEngine()
        {
            var folder = Folder();

            // The Assemblies and Usings attributes hold XML-escaped macro markers around the
            // placeholder X. The test expects the engine to resolve them so the script compiles.
            // The row director upper-cases hwIPHostName and returns the single row it was given.
            Run(folder, Setup(folder, "None", @"<RowDirectorScript Assemblies=""System.dll,/***&lt;ColliderAssembly01*1*&gt;***/X/***&lt;/ColliderAssembly01*1*&gt;***/"" Usings=""using /***&lt;ColliderNamespace01*1*&gt;***/X/***&lt;/ColliderNamespace01*1*&gt;***/.AbstractCollider;"">
<Code><![CDATA[return new PuzzleBox.RowDirector((row, box, clusterStatus, sourceStatus, falloutRow) => { row.ShapeValueMap[""hwIPHostName""] = row.ShapeValueMap[""hwIPHostName""].ToUpper(); return new[] { row }; })]]></Code></RowDirectorScript>"));

            // Row 1 is host1, with its name upper-cased by the script and the other fields
            // unchanged.
            Assert.Equal("\"1\",\"GUID-1\",\"HOST1\",\"XSF\"", ReadCsv(Path.Combine(folder, "xsf.zip"), "System.csv")[1]);
        }

        // A batch size of 0 sets no limit: every source is extracted before the rule removes it.
        [Fact]
        public void BatchSizeZeroTakesEverySource()
        {
            var folder = Folder();
            var action = Setup(folder, "Delete");
            action.BatchSize = "0";

            Run(folder, action);

            // A header plus both sources makes three lines, and Delete then empties the in folder.
            Assert.Equal(3, ReadCsv(Path.Combine(folder, "xsf.zip"), "System.csv").Length);
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "in")));
        }

        // A second Update in the same process keeps its own batch size: the first one's limit of 1 does not stay.
        [Fact]
        public void UpdateAfterABatchOfOneRewritesEverySource()
        {
            // The first run, with a batch size of 1, uses its own folder. Only the second run,
            // with 0, is checked.
            var first = Folder();
            var action = Setup(first, "Update");
            action.BatchSize = "1";
            Run(first, action);
            var folder = Folder();
            action = Setup(folder, "Update");
            action.BatchSize = "0";

            Run(folder, action);

            // Both sources must be rewritten into the second run's out folder, which shows the
            // limit of 1 did not carry over.
            Assert.Equal(new[] { "host1.xsf", "host2.xsf" }, Directory.GetFiles(action.XSFOut).Select(Path.GetFileName).OrderBy(f => f));
        }

        // The tree map behind CloseChild: a name met again under another parent does not send its later siblings there.
        [Fact]
        public void TreeMapKeepsTheActualParentAfterANameSeenUnderAnother()
        {
            var file = Path.Combine(Folder(), "sample.xml");
            // x appears first under a and then under b, and y follows that second x. The map,
            // keyed by child name, must give y's parent as b, not a.
            File.WriteAllText(file, "<root><a><x/></a><b><x></x><y/></b></root>");

            // The true argument and the reader factory decide how the file is read. Each call of
            // the factory gets a path and returns an XmlFlowReader over a new XmlReader.
            var map = SOLDERA.Common.API.StreamAdapter.AbstractCollider.CrossDataflow.AnalyzeChildMap(file, true,
                path => new SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders.XmlFlowReader(System.Xml.XmlReader.Create(path)));

            Assert.Equal("b", map["y"]);
        }

        /// <summary>
        /// Each case gives the rule, the files expected in out, and the files expected to remain in
        /// in, sorted by name.
        /// </summary>
        [Theory]
        [InlineData("Move", new[] { "host1.xsf", "host2.xsf" }, new string[0])]
        [InlineData("Delete", new string[0], new string[0])]
        [InlineData("None", new string[0], new[] { "host1.xsf", "host2.xsf" })]
        public void RuleIsAppliedToTheSources(string rules, string[] outFiles, string[] inFiles)
        {
            var folder = Folder();
            var action = Setup(folder, rules);
            // host1's bytes are read before the run, to compare with what Move places in out.
            var original = File.ReadAllBytes(Path.Combine(folder, "in", "host1.xsf"));

            Run(folder, action);

            // Whatever the rule, System.csv holds a header and one row per source, so the sources
            // are read before the rule acts on them.
            Assert.Equal(3, ReadCsv(Path.Combine(folder, "xsf.zip"), "System.csv").Length);
            Assert.Equal(outFiles, Directory.GetFiles(action.XSFOut).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(inFiles, Directory.GetFiles(action.XSFIn).Select(Path.GetFileName).OrderBy(f => f));
            // Move hands the sources on unchanged.
            if (rules == "Move")
                Assert.Equal(original, File.ReadAllBytes(Path.Combine(folder, "out", "host1.xsf")));
        }

        [Fact]
        public void MissingInputFolderEndsWithTheNotAccessibleMessage()
        {
            var folder = Folder();
            var action = Setup(folder, "None");
            action.XSFIn = Path.Combine(folder, "missing");

            // With the in folder missing, Run throws an ArgumentException whose message starts
            // with the checked path.
            var error = Assert.Throws<ArgumentException>(() => Run(folder, action));

            Assert.StartsWith("[API] Checking " + action.XSFIn + " is not accessible", error.Message);
        }
    }
}
