/*
 * Wraps a conversion to CSV behind ITransform and adds static driver methods that run that
 * conversion against case folders beside the assembly. The instance Transform builds a
 * PuzzleTransformConfig from an object, from XML text or from a built-in default, and lays the
 * caller's arguments over it. It then restores escaped markup in the Connection string and passes
 * the config and the instance director maps to XSF2CSVTransform or REST2CSVTransform, depending on
 * whether the Connection JSON carries a Uri. Most static drivers load a config file, point its
 * input and output folders at case directories and call XSF2CSVTransform directly with fresh empty
 * maps; some only compare existing files or exercise XmlReader.
 */
using SOLDERA.API.TORLENO.CASPERTransform;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Helpers;
using System.Xml;
using System.Xml.Serialization;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    /// <summary>
    /// Each instance starts with its own empty director maps, and Transform passes those instances
    /// on unchanged.
    /// </summary>
    public class HPUDXSF2CSVTransform : ITransform
    {
        /// <summary>
        /// Expands macros in raw config text before it is deserialized, using a fixed three-entry
        /// table; the LogWriteLine01 entry maps to null, so what MacroMapHelper does with a null
        /// value decides how that macro comes out.
        /// </summary>
        public static string ReplaceConfigMacro(string configText)
        {
            var settings = new Dictionary<string, string>
            {
                {"ColliderAssembly01", "MsNet4_MOVEUP.Portal20140604.dll"},
                {"ColliderNamespace01", "MsNet4_MOVEUP.Portal20140604.Lab"},
                {"LogWriteLine01", null},
            };
            return MacroMapHelper.ReplaceConfigMacro(configText, settings);
        }


        /// <summary>
        /// Returns a new empty map on every call, so each driver hands XSF2CSVTransform its own
        /// dictionary and anything added during one run stays out of the next.
        /// </summary>
        public static IDictionary<string, AbstractCollider.PuzzleBox.ShapeDirector> FactorShapeDirectorMap()
        {
            return new Dictionary<string, AbstractCollider.PuzzleBox.ShapeDirector> { };
        }
        /// <summary>
        /// Same pattern as the shape map: a new empty dictionary per call.
        /// </summary>
        public static IDictionary<string, AbstractCollider.PuzzleBox.RowDirector> FactorRowDirectorMap()
        {
            return new Dictionary<string, AbstractCollider.PuzzleBox.RowDirector> { };
        }

        /// <summary>
        /// Public and mutable; Transform passes these exact dictionaries downstream, so entries a
        /// caller adds before calling Transform reach both the XSF path and the REST path.
        /// </summary>
        public IDictionary<string, AbstractCollider.PuzzleBox.ShapeDirector> ShapeDirectorMap = new Dictionary<string, AbstractCollider.PuzzleBox.ShapeDirector> { };
        public IDictionary<string, AbstractCollider.PuzzleBox.RowDirector> RowDirectorMap = new Dictionary<string, AbstractCollider.PuzzleBox.RowDirector> { };

        /// <summary>
        /// Drivers that are invoked by hand; the equivalence checks throw a bare Exception on
        /// mismatch, and the transform runs leave their results as files in the case output
        /// folders.
        /// </summary>
        public static class HPUDXSF2CSVTransformUnitTest1
        {
            /// <summary>
            /// Location is the full path of the assembly file, so the "..\" step leaves the file
            /// name, not its folder. Example: C:\run\bin\App.dll gives
            /// C:\run\bin\App.dll\..\SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases, which the
            /// file system resolves to
            /// C:\run\bin\SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases.
            /// </summary>
            static string GetCasePath()
            {
                var ExecutingPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                var CasePath = System.IO.Path.Combine(System.IO.Path.Combine(ExecutingPath, @"..\"), @"SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases");
                return CasePath;
            }
            /// <summary>
            /// Reads the config as text so its macros are expanded before XmlSerializer parses it;
            /// configs read straight from disk in other drivers skip both this step and the
            /// Connection restore.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_ExternalTasks()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(ReplaceConfigMacro(System.IO.File.ReadAllText(@System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml"))))))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_ExternalTasks");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv_ExternalTasks");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Runs the same transform ten times into sample0 to sample9 and throws unless the
            /// Pass-through_A_APU.csv files from all runs pass IsLitsumEqualsInFiles; the config is
            /// read directly, so no macro expansion or Connection restore happens here.
            /// </summary>
            public static void TestEquivalent_Transform_TORLENOPuzzleTransformConfig_SpecTuning_ExternalTasks()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();

                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_ExternalTasks");
                    // The array only supplies ten positions; the indexed Select ignores its zero
                    // values and yields 0 through 9.
                    var fileIterationList = new int[10].Select((int dummy, int i) => i);
                    // The query is deferred, so Run(i) executes for each index only as
                    // IsLitsumEqualsInFiles enumerates the sequence, and the transforms happen
                    // inside that call.
                    bool run = ColliderTransform.TestingTools.Equivalent.IsLitsumEqualsInFiles(
                     from i in fileIterationList
                     select Run(i)
                    );
                    // Local function that captures config, so every call overwrites the same
                    // config.OutputFolder before it transforms.
                    string Run(int i)
                    {
                        string outDir = System.IO.Path.Combine(@"outputFolder_csv_ExternalTasks", "sample" + i.ToString());
                        outDir = System.IO.Path.Combine(CasePath, outDir);
                        if (!System.IO.Directory.Exists(outDir))
                        {
                            System.IO.Directory.CreateDirectory(outDir);
                        }
                        // Emptying the folder first means the path returned below can only name
                        // this run's output, not a file left by an earlier run.
                        foreach (var del in System.IO.Directory.GetFiles(outDir))
                        {
                            System.IO.File.Delete(del);
                        }
                        config.OutputFolder = outDir;
                        XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                        // Only this one CSV per run takes part in the comparison.
                        return System.IO.Path.Combine(outDir, "Pass-through_A_APU.csv");
                    }
                    if (!run) throw new Exception();
                }
            }
            /// <summary>
            /// Compares two CSVs that already exist under sample_NEW and sample_OLD without running
            /// a transform, so both folders must be filled beforehand.
            /// </summary>
            public static void TestEquivalent_ExternalTasks_NEWOLD()
            {
                var CasePath = GetCasePath();
                var dir = System.IO.Path.Combine(CasePath, @"outputFolder_csv_ExternalTasks");
                bool run = ColliderTransform.TestingTools.Equivalent.IsLitsumEqualsInFiles(new[] { 
                    System.IO.Path.Combine(dir, @"sample_NEW\Pass-through_A_APU.csv"),
                    System.IO.Path.Combine(dir, @"sample_OLD\Pass-through_A_APU.csv"),
                 });
                if (!run) throw new Exception();
            }
            /// <summary>
            /// Applies the same check to two XML files in an input folder instead of CSV outputs,
            /// again with no transform run.
            /// </summary>
            public static void TestEquivalent_ExternalTasks_1617()
            {
                var CasePath = GetCasePath();
                var dir = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_BUG01807\New folder");
                bool run = ColliderTransform.TestingTools.Equivalent.IsLitsumEqualsInFiles(new[] { 
                    System.IO.Path.Combine(dir, @"RevealIT001_16.xml"),
                    System.IO.Path.Combine(dir, @"RevealIT001_17.xml"),
                 });
                if (!run) throw new Exception();
            }
            /// <summary>
            /// Uses the config file stored in its own case input folder rather than the shared one,
            /// read directly without macro expansion.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_BUG02021()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder_xsf_BUG02021\TORLENOPuzzleConfig_SpecTuning.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_BUG02021");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv_BUG02021");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Starts from the macro-expanded shared config and overrides batching, setting
            /// InputFetchSize to "100" and OutGoingFileCountInBatch to "20"; both are assigned as
            /// strings.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_BUG02088()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(ReplaceConfigMacro(System.IO.File.ReadAllText(@System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml"))))))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_BUG02088");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv_BUG02088");
                    config.InputFetchSize = "100";
                    config.OutGoingFileCountInBatch = "20";
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Runs no transform: it opens up to 200 files from the case folder with XmlReader in
            /// batches of 20 and reads only the first node of each.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_BUG02088_XmlReader()
            {
                var caseDir = GetCasePath();
                var files = System.IO.Directory.GetFiles(System.IO.Path.Combine(caseDir, @"inputFolder_xml_BUG02088")).Take(200);
                foreach (var uri in files)
                {
                    if (!System.IO.Path.HasExtension(uri))
                    {
                        var newUri = System.IO.Path.ChangeExtension(uri, ".xml");
                    }
                }
                // Lists the folder again, so the batching below works from the directory as it is
                // at this point.
                files = System.IO.Directory.GetFiles(System.IO.Path.Combine(caseDir, @"inputFolder_xml_BUG02088")).Take(200);
                lock (files)
                {
                    var remainFiles = files.ToArray();
                    var count = 20;
                    object lockObject = new object();
                    // Example: 45 files give batches of 20, 20 and 5, and the loop ends once Skip
                    // leaves an empty array.
                    while (0 < remainFiles.Length)
                    {
                        string[] use;
                        lock (lockObject)
                        {
                            use = remainFiles.Take(count).ToArray();
                            remainFiles = remainFiles.Skip(count).ToArray();
                        }
                        // A MaxDegreeOfParallelism of 1 makes each batch open its files one at a
                        // time.
                        Parallel.ForEach(use, new ParallelOptions() { MaxDegreeOfParallelism = 1 }, (uri) =>
                        {
                            var reader = XmlReader.Create(uri);
                            reader.Read();
                        });
                        // Runs a full garbage collection after each batch, before the next batch
                        // is taken.
                        GC.Collect();
                    }
                }
            }
            /// <summary>
            /// Baseline run: the shared config is read directly and transforms inputFolder_xsf into
            /// outputFolder_csv.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Same input as the baseline but with the MASTERALLDIFF config file and its own output
            /// folder, so the two outputs sit side by side.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_MASTERALLDIFF()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning_MASTERALLDIFF.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv_MASTERALLDIFF");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_100XSF1G()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(ReplaceConfigMacro(System.IO.File.ReadAllText(@System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml"))))))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                    // The two ".." steps climb from the case folder to a sibling tree, e.g.
                    // ...\SOLDERA.API.TORLENO\XSFTransform\XmlTetrisTestCases becomes
                    // ...\SOLDERA.API.TORLENO\XSFxml2TableCSV\XmlTetrisTestCases\XSF_IN.
                    config.InputFolder = System.IO.Path.Combine(System.IO.Path.Combine(CasePath, @"..\..\XSFxml2TableCSV\XmlTetrisTestCases"), @"XSF_IN");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_SpecTuning_100XSF1G");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Same large input set as above, but with the MASTERALLDIFF config read directly,
            /// without macro expansion.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_100XSF1G_MASTERALLDIFF()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning_MASTERALLDIFF.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(System.IO.Path.Combine(CasePath, @"..\..\XSFxml2TableCSV\XmlTetrisTestCases"), @"XSF_IN");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_SpecTuning_100XSF1G_MASTERALLDIFF");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// AHAU config over the baseline input, written to its own output folder.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_AHAU()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning_AHAU.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv_AHAU");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
            /// <summary>
            /// Writes into outputFolder_csv, the same folder the baseline run uses, so the results
            /// of both land in one place.
            /// </summary>
            public static void Test_Transform_TORLENOPuzzleTransformConfig_SpecTuning_Pass_through_APU()
            {
                var shapeDirectorMap = FactorShapeDirectorMap();
                var rowDirectorMap = FactorRowDirectorMap();
                var CasePath = GetCasePath();
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (XmlReader reader = XmlReader.Create(System.IO.Path.Combine(CasePath, @"inputFolder\TORLENOPuzzleConfig_SpecTuning.xml")))
                {
                    var config = (PuzzleTransformConfig)ser.Deserialize(reader);
                    config.InputFolder = System.IO.Path.Combine(CasePath, @"inputFolder_xsf_JLU19_58946B195869");
                    config.OutputFolder = System.IO.Path.Combine(CasePath, @"outputFolder_csv");
                    XSF2CSVTransform.Transform(config, shapeDirectorMap, rowDirectorMap);
                }
            }
        }
        /// <summary>
        /// Entry point for callers. Non-empty transformConfig text overrides transformConfigObject,
        /// which in turn overrides the built-in default. The folder and file arguments always
        /// replace the config's values, even when null. The three batch settings and the fetch size
        /// replace them only when supplied.
        /// </summary>
        public void Transform(
            string inputFolder = null,
            string[] inputFiles = null,
            string outputFolder = null,
            string transformConfig = null,
            SOLDERA.API.TORLENO.ColliderTransform.PuzzleTransformConfig transformConfigObject = null,
            string outGoingRowCountInBatch = null,
            string outGoingRowTiggerByShapeSize = null,
            string outGoingFileCountInBatch = null,
            string inputParallelOptions = null,
            string outputParallelOptions = null,
            int? inputFetchSize = null,
            CancellationTokenSource cts = null,
            APIExtensionsDTO apiExtensionsDTO = null
            )
        {
            // Creates a source when none is given, so both downstream transforms receive one.
            cts = cts ?? new CancellationTokenSource();
            var config = transformConfigObject ?? TORLENOPuzzleTransformConfig.TORLENOPuzzleTransformConfig_SpecTuning;
            if (!string.IsNullOrEmpty(transformConfig))
            {
                XmlSerializer ser = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (System.IO.StringReader reader = new System.IO.StringReader(transformConfig))
                {
                    config = (PuzzleTransformConfig)ser.Deserialize(reader);
                }
            }
            // Applies to whichever config was chosen, the default included; Connection must be
            // non-null here, or Replace throws.
            config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
            // Assigned unconditionally, so passing null clears any folder or file list the config
            // already had.
            config.InputFolder = inputFolder;
            config.InputFiles = inputFiles;
            config.OutputFolder = outputFolder;
            config.OutGoingFileCountInBatch = outGoingFileCountInBatch ?? config.OutGoingFileCountInBatch;
            config.OutGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize ?? config.OutGoingRowTiggerByShapeSize;
            config.OutGoingRowCountInBatch = outGoingRowCountInBatch ?? config.OutGoingRowCountInBatch;
            // An int fetch size is stored as its decimal string, e.g. 500 becomes "500"; null
            // keeps the config's value.
            config.InputFetchSize = inputFetchSize.HasValue ? inputFetchSize.Value.ToString() : config.InputFetchSize;
            {
                // Parses Connection as JSON to look for a Uri member; the enclosing block keeps v
                // and uri local to this dispatch.
                var v = (dynamic)Json.Decode(config.Connection); string uri = null;
                // Any failure while reading or casting Uri is swallowed and leaves uri null, which
                // selects the XSF path.
                try { uri = (string)v.Uri; } catch { }
                // With no Uri, XSF2CSVTransform works from the configured folders; a non-empty Uri
                // sends the same config, maps, token source and extensions to REST2CSVTransform
                // instead.
                if (string.IsNullOrEmpty(uri)) { XSF2CSVTransform.Transform(config, ShapeDirectorMap, RowDirectorMap, cts, apiExtensionsDTO); }
                else
                {
                    REST2CSVTransform.Transform(config, ShapeDirectorMap, RowDirectorMap, cts, apiExtensionsDTO);
                }
            }
        }
    }
}
