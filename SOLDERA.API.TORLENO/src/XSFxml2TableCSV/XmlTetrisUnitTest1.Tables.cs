/*
 * Runs table extraction end to end as a set of static entry points. Each one resolves a case
 * folder, prepares an output folder beneath it and passes an input folder plus a table-set factory
 * to one of two converters. Packed XSF inputs go through XmlTetris.XSF2CSV, which also takes a
 * callback that wraps each input stream in an XmlFlowReader. Plain XML inputs go through the
 * TetrisProviders XmlTetris.XML2CSV, which takes no reader callback. Every call passes a puzzle
 * config, a restrainGrain one tenth of persistanceOnTableRecordThreshold (1000 against 10000, or
 * 100000 against 1000000) and a parallelism cap of 20. Six methods share the outputFolder name
 * under the case path.
 */
using System.Collections.Generic;

using System.IO;
using System.Xml;

using SOLDERA.API.TORLENO.AbstractCollider;

using acw = SOLDERA.API.TORLENO.AbstractCollider.AbstractCollector.CollectorWriters;
using acr = SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using tp = SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    /// <summary>
    /// Tetris trasformation
    /// </summary>
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// Runs the packed XSF inputs in XSF_IN_2000 through every table in
            /// Test_TORLENOExtractor_Full_TableMapConfigs. Output goes to a fresh folder under the
            /// case path.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_XSF_2000XSF15G()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "XSF_CSV_2000_TORLENOExtractor_Full");
                CreateNewFolder(TestOutputPath);

                // Input and output both sit under the same case path, so the XSF_IN_2000 folder
                // and the output folder are siblings.
                var InputFolder = Path.Combine(TestCasePath, "XSF_IN_2000");

                // lookInfo and SourceFileSnapX are left null, and only the input folder names the
                // sources. The reader factory ignores src and builds an XmlFlowReader over an
                // XmlReader created on the stream it is given.
                XmlTetris.XSF2CSV(
                    lookInfo: null, 
                    InputFolderX: InputFolder, 
                    SourceFileSnapX: null, 
                    OutputCSVFolderX: TestOutputPath, 
                    factoryMapConfigX: () => { return new TableClusterConfig() { Tables = Test_TORLENOExtractor_Full_TableMapConfigs }; }, 
                    autoTableVirtual: XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig()
                    ,
                    factorAtomFlowReaderX: (stream, src) => { return new acr.XmlFlowReader(XmlReader.Create(stream)); }
                    ,
                    restrainGrain: 100000 // 1 / 10
                    ,
                    persistanceOnTableRecordThreshold: 1000000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }

            /// <summary>
            /// Extracts only the GS_PROCESSOR01 table from plain XML in inputFolder, because the
            /// list built inside the factory holds that single map.
            /// </summary>
            public static void Test_GS_PROCESSOR1()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder");
                // The positional arguments are the input folder, a null, the output folder, the
                // table factory and the puzzle config. The tuning arguments that follow are named.
                tp.XmlTetris.XML2CSV(folder, null, TestOutputPath, () => { return new TableClusterConfig() { Tables = new List<TableMapConfig> { Test_TORLENOExtractor_Full_TableMapConfig_GS_PROCESSOR01 } }; }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig()
                    ,
                    restrainGrain: 1000 // 1/10
                    ,
                    persistanceOnTableRecordThreshold: 10000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }

            /// <summary>
            /// Builds its one-table map inline instead of referencing a shared member, so column
            /// changes here affect only this method.
            /// </summary>
            public static void Test_GUID()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder");
                tp.XmlTetris.XML2CSV(folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = new List<TableMapConfig> { new TableMapConfig
{
    // Two FieldMapConfig entries in this order: the @SrcUriIndex1Based source paired with the
    // Desire name ResourceID, then hwAssetTag paired with GUID.
    Name = "GUID",
    Fields = new List<FieldMapConfig>()
    {
        new FieldMapConfig() { Source="@SrcUriIndex1Based", Desire="ResourceID"},
        new FieldMapConfig() { Source="hwAssetTag", Desire="GUID"},
    }
} } };
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(),
                restrainGrain: 1000 // 1/10
                ,
                persistanceOnTableRecordThreshold: 10000
                ,
                maximumDegreeOfParallelism: 20
                );
            }

            /// <summary>
            /// Same shape as Test_GUID with its own table name. It writes into the same
            /// outputFolder as Test_GUID and the other outputFolder methods.
            /// </summary>
            public static void Test_GS_WORKSTATION_STATUS()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder");
                tp.XmlTetris.XML2CSV(folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = new List<TableMapConfig> { new TableMapConfig
{
    // ResourceID again comes from @SrcUriIndex1Based, here alongside hwScanDate under the Desire
    // name LastHWScan.
    Name = "GS_WORKSTATION_STATUS",
    Fields = new List<FieldMapConfig>()
    {
        new FieldMapConfig() { Source="@SrcUriIndex1Based", Desire="ResourceID"},
        new FieldMapConfig() { Source="hwScanDate", Desire="LastHWScan"},
    }
} } };
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(),
                restrainGrain: 1000 // 1/10
                ,
                persistanceOnTableRecordThreshold: 10000
                ,
                maximumDegreeOfParallelism: 20
                );
            }

            /// <summary>
            /// Reads XSF input from a fixed absolute directory instead of the case path. Both table
            /// maps are produced by method calls inside the lambda, so each run of the config
            /// factory calls them afresh.
            /// </summary>
            public static void Test_GS_COMPUTER_SYSTEM()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");

                var folder = Path.Combine(@"D:\devuser\MsNet4_MOVEUP\Portal20140604\Lab\XSFxml2TableCSV\XmlTetrisTestCases", "inputFolder_xsf_one");

                XmlTetris.XSF2CSV(null, folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = new List<TableMapConfig> {
                        Test_FactorGS_COMPUTER_SYSTEM_MapConfig01()
                        ,Test_FactorGS_COMPUTER_SYSTEM_MapConfig02()
                    }
                                };
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig()
                    ,
                    (stream, src) => { return new acr.XmlFlowReader(XmlReader.Create(stream)); }
                
                    ,
                    restrainGrain: 1000 // 1/10
                    ,
                    persistanceOnTableRecordThreshold: 10000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }

            /// <summary>
            /// Uses the same two GS_COMPUTER_SYSTEM tables as Test_GS_COMPUTER_SYSTEM, but refers
            /// to them by name without a call. Input comes from XSF_IN under the case path.
            /// </summary>
            public static void Test_GS_COMPUTER_SYSTEM_XSF_100XSF1G()
            {
                 var TestCasePath = GetCasePath();
                 var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");
                 CreateNewFolder(TestOutputPath);

                var folderXSF = Path.Combine(TestCasePath, "XSF_IN");

                // The XSF2CSV positional order is lookInfo (null), the input folder, the source
                // snapshot (null), the output folder, the table factory, the puzzle config and the
                // stream reader factory.
                XmlTetris.XSF2CSV(null, folderXSF, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = new List<TableMapConfig> {
                        Test_GS_COMPUTER_SYSTEM_MapConfig01, Test_GS_COMPUTER_SYSTEM_MapConfig02   
                    }
                    };
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig()
                    ,
                    (stream, src) => { return new acr.XmlFlowReader(XmlReader.Create(stream)); }

                    ,
                    restrainGrain: 1000 // 1/10
                    ,
                    persistanceOnTableRecordThreshold: 10000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }

            /// <summary>
            /// Runs the general field-set group over plain XML with the larger tuning pair, grain
            /// 100000 and threshold 1000000, as the full-extractor XSF run does.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_General()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder_TORLENOExtractor_Full_General");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder");
                tp.XmlTetris.XML2CSV(folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = Test_FieldSetGroup_TORLENOExtractor_Full_General };
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(),
                restrainGrain: 100000 // 1/10
                ,
                persistanceOnTableRecordThreshold: 1000000
                ,
                maximumDegreeOfParallelism: 20
                );
            }

            /// <summary>
            /// Returns a new PuzzleConfig on each call with IsAsCloseChild set. Only the two
            /// SCANFILE2DB methods below call this unqualified version; the other methods call the
            /// TORLENO_SpecTuning factory.
            /// </summary>
            public static PuzzleConfig FactoryTORLENOPuzzleConfig()
            {
                return new PuzzleConfig { IsAsCloseChild = true };
            }

            /// <summary>
            /// Applies the SCANFILE2DB table set to inputFolder_xsf with the small tuning pair. The
            /// next method applies the same set to XSF_IN with the large pair.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_SCANFILE2DB_SOURCE_v18_XSF()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder_SCANFILE2DB_SOURCE_v18");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder_xsf");
                XmlTetris.XSF2CSV(null, folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = Test_SCANFILE2DB_TableMapConfigs };
                }, FactoryTORLENOPuzzleConfig()
                    ,
                    (stream, src) => { return new acr.XmlFlowReader(XmlReader.Create(stream)); }
                    ,
                    restrainGrain: 1000 // 1/10
                    ,
                    persistanceOnTableRecordThreshold: 10000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }


            /// <summary>
            /// Output goes to its own XSF_CSV_SCANFILE2DB_SOURCE_v18 folder rather than the
            /// outputFolder_SCANFILE2DB_SOURCE_v18 folder used by the inputFolder_xsf run, so the
            /// two runs do not share an output folder.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_SCANFILE2DB_SOURCE_v18_100XSF1G()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "XSF_CSV_SCANFILE2DB_SOURCE_v18");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "XSF_IN");

                XmlTetris.XSF2CSV(null, folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = Test_SCANFILE2DB_TableMapConfigs };
                }, FactoryTORLENOPuzzleConfig()
                    ,
                    (stream, src) => { return new acr.XmlFlowReader(XmlReader.Create(stream)); }
                    ,
                    restrainGrain: 100000 // 1/10
                    ,
                    persistanceOnTableRecordThreshold: 1000000
                    ,
                    maximumDegreeOfParallelism: 20
                    );
            }


            /// <summary>
            /// Reads from its own inputFolder_UD_Fileinfo but writes to the shared outputFolder.
            /// Its single table is Test_UD_Fileinfo_MapConfig, wrapped in a new one-element list
            /// each time the factory runs.
            /// </summary>
            public static void Test_UD_Fileinfo()
            {
                var TestCasePath = GetCasePath();
                var TestOutputPath = Path.Combine(TestCasePath, "outputFolder");
                CreateNewFolder(TestOutputPath);

                var folder = Path.Combine(TestCasePath, "inputFolder_UD_Fileinfo");
                tp.XmlTetris.XML2CSV(folder, null, TestOutputPath, () => {
                    return new TableClusterConfig() { Tables = new List<TableMapConfig> { Test_UD_Fileinfo_MapConfig } }; 
                }, XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(),
                restrainGrain: 1000 // 1/10
                ,
                persistanceOnTableRecordThreshold: 10000
                ,
                maximumDegreeOfParallelism: 20
                );
            }

        }
    }
}
