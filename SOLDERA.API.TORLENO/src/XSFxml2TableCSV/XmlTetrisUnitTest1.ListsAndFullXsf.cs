/*
 * Runs end-to-end scenarios that convert folders of XML or XSF input into CSV tables, each under
 * the case folder given by GetCasePath. Most scenarios prepare an output folder with
 * CreateNewFolder, build a PuzzleConfig, and call either ProviderXmlTetris.XML2CSV or the
 * enclosing XmlTetris class's XSF2CSV. Each call gets the input folder, the output folder, a
 * delegate that builds a TableClusterConfig, and the puzzle config. The StackJoin cases vary how
 * children are declared: defaults, a hand-written AdditionShapeChildMap, or a tree map read ahead
 * from a sample file. No method returns a value or inspects the written files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using ProviderXmlTetris = SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders.XmlTetris;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// Converts the MissFirst input folder through one filtered table of three g@ columns.
            /// The tree map is first analyzed from a sample file in that folder, and close-as-child
            /// is switched on for the whole run. The MissLast and MissThat tests repeat this body
            /// exactly, changing only the folder suffix and the table name, so a change to the
            /// filter or fields here should be mirrored in both.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissFirst_CloseChild_Compensate()
            {
                var path = GetCasePath();

                // The output folder is prepared before any config is built, so the conversion
                // below always has a target directory to write into.
                CreateNewFolder(Path.Combine(path, "outputFolder"));

                var puzzConfig = FactorySamplePuzzleConfig();
                // The sample tree map is analyzed from one file inside the same folder that
                // XML2CSV converts afterwards, and the map must already be stored on puzzConfig
                // before puzzConfig is passed on. The reader factory wraps each stream in an
                // XmlFlowReader over XmlReader.Create with default settings.
                puzzConfig.XmlSampleTreeMap =
                    CrossDataflow.AnalyzeChildMap(
                        Path.Combine(path,
                            @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissFirst\b1osacovn18-00163E7E060E.xml"),
                        true,
                        stream => new XmlFlowReader(XmlReader.Create(stream)));
                // IsAsCloseChild is a single switch on the whole config, unlike the per-element
                // CloseAsChildMap entries set in the ListBlockAfterBlock variants.
                puzzConfig.IsAsCloseChild = true;
                  
                // The second argument is passed as null in every XML2CSV call here, and the tables
                // arrive as a delegate, so the TableClusterConfig is only built when XML2CSV
                // invokes it.
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissFirst"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                // The table is named after its test method, and the ShapeDirector
                                // is built from two lambdas: the shape must equal "g@b" exactly
                                // under ordinal string comparison, and the value must be non-empty
                                // and end in "2". For example "12" passes, while "21", "" and null
                                // all fail.
                                Name = @"TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissFirst_CloseChild_Compensate",
                                ShapeDirector =
                                    CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == @"g@b",
                                        value => !string.IsNullOrEmpty(value) && value.EndsWith("2")),
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"g@b", Desire = @"b"},
                                    new FieldMapConfig() {Source = @"g@c", Desire = @"c"},
                                    new FieldMapConfig() {Source = @"g@d", Desire = @"d"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            }

            /// <summary>
            /// Identical to the MissFirst case except that both the sample file and the converted
            /// folder are the MissLast input.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissLast_CloseChild_Compensate()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                var puzzConfig = FactorySamplePuzzleConfig();
                // The sample file name matches the one in the MissFirst folder, so only the folder
                // part of the path distinguishes the three filter variants.
                puzzConfig.XmlSampleTreeMap =
                    CrossDataflow.AnalyzeChildMap(
                        Path.Combine(path,
                            @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissLast\b1osacovn18-00163E7E060E.xml"),
                                
                        true,
                        stream => new XmlFlowReader(XmlReader.Create(stream)));
                puzzConfig.IsAsCloseChild = true;
                  
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissLast"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                // Changing this name alone does not change the run; the filter and
                                // the three g@ field mappings must stay aligned with the MissFirst
                                // and MissThat cases.
                                Name = @"TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissLast_CloseChild_Compensate",
                                ShapeDirector =
                                    CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == @"g@b",
                                        value => !string.IsNullOrEmpty(value) && value.EndsWith("2")),
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"g@b", Desire = @"b"},
                                    new FieldMapConfig() {Source = @"g@c", Desire = @"c"},
                                    new FieldMapConfig() {Source = @"g@d", Desire = @"d"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            } 

            /// <summary>
            /// Third variant of the same filtered conversion, reading sample and data from the
            /// MissThat folder.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissThat_CloseChild_Compensate()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                var puzzConfig = FactorySamplePuzzleConfig();
                puzzConfig.XmlSampleTreeMap =
                    CrossDataflow.AnalyzeChildMap(
                        Path.Combine(path,
                            @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissThat\b1osacovn18-00163E7E060E.xml"),
                        true,
                        stream => new XmlFlowReader(XmlReader.Create(stream)));
                // Set after the tree map is assigned; both settings are in place before the single
                // XML2CSV call below.
                puzzConfig.IsAsCloseChild = true;
                  
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st_MissThat"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_MissThat_CloseChild_Compensate",
                                ShapeDirector =
                                    CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == @"g@b",
                                        value => !string.IsNullOrEmpty(value) && value.EndsWith("2")),
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"g@b", Desire = @"b"},
                                    new FieldMapConfig() {Source = @"g@c", Desire = @"c"},
                                    new FieldMapConfig() {Source = @"g@d", Desire = @"d"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            }

            /// <summary>
            /// Baseline case with a fresh default PuzzleConfig and two plain columns, a and b, each
            /// mapped to the same name.
            /// </summary>
            public static void TestStackJoin_ListAfterList()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // Without a sample tree map or child settings, the conversion of this folder
                // relies only on PuzzleConfig defaults.
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_ListAfterList"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_ListAfterList",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"a", Desire = @"a"},
                                    new FieldMapConfig() {Source = @"b", Desire = @"b"}
                                }
                            }
                        }
                    },
                    FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Default-config conversion of the ListBlockAfterBlock folder; the AdditionChild and
            /// AheadAnalyze tests convert the same folder with extra "block" settings, so their
            /// outputs can be compared with this one.
            /// </summary>
            public static void TestStackJoin_ListBlockAfterBlock()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_ListBlockAfterBlock"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_ListBlockAfterBlock",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"a", Desire = @"a"},
                                    new FieldMapConfig() {Source = @"b", Desire = @"b"}
                                }
                            }
                        }
                    },
                    FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Declares the children of "block" by hand instead of analyzing a sample file.
            /// </summary>
            public static void TestStackJoin_ListBlockAfterBlock_AdditionChild()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                var puzzConfig = FactorySamplePuzzleConfig();
                // Lists a and b as the children of the "block" key, the same two names the table
                // maps as columns.
                puzzConfig.AdditionShapeChildMap.Add("block", new List<string>(){"a","b"});
                // Because FactorySamplePuzzleConfig returns a new PuzzleConfig on each call, both
                // entries affect only this test's run.
                puzzConfig.CloseAsChildMap.Add("block", true);

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_ListBlockAfterBlock"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_ListBlockAfterBlock_AdditionChild",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"a", Desire = @"a"},
                                    new FieldMapConfig() {Source = @"b", Desire = @"b"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            }

            /// <summary>
            /// Same folder and columns as the AdditionChild case, but the child map comes from
            /// analyzing a sample file ahead of the run rather than from a hand-written list.
            /// </summary>
            public static void TestStackJoin_ListBlockAfterBlock_AheadAnalyze()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                var puzzConfig = FactorySamplePuzzleConfig();
                // The analyzed file sits inside the folder converted below, so the sample and the
                // data share one structure.
                puzzConfig.XmlSampleTreeMap =
                    CrossDataflow.AnalyzeChildMap(
                        Path.Combine(path, @"inputFolder_ListBlockAfterBlock\b1osacovn18-00163E7E060E.xml"),
                        true,
                        stream => new XmlFlowReader(XmlReader.Create(stream)));
                // "block" is still marked close-as-child explicitly; the analyzed tree map is not
                // shown to set this flag.
                puzzConfig.CloseAsChildMap.Add("block", true);

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_ListBlockAfterBlock"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_ListBlockAfterBlock_AheadAnalyze",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"a", Desire = @"a"},
                                    new FieldMapConfig() {Source = @"b", Desire = @"b"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            }

            /// <summary>
            /// Default-config conversion of the NameInsideName folder with the same a and b columns
            /// as the list cases.
            /// </summary>
            public static void TestStackJoin_NameInsideName()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, @"inputFolder_NameInsideName"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig()
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                Name = @"TestStackJoin_NameInsideName",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig() {Source = @"a", Desire = @"a"},
                                    new FieldMapConfig() {Source = @"b", Desire = @"b"}
                                }
                            }
                        }
                    },
                    FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Returns a new PuzzleConfig on every call, so tests that add map entries or set flags
            /// on the result never share that state.
            /// </summary>
            public static PuzzleConfig FactorySamplePuzzleConfig()
            {
                return new PuzzleConfig();
            }

            /// <summary>
            /// Full XSF extraction of one input folder using the shared extractor tables plus the
            /// product-file table with its shape and row directors.
            /// </summary>
            public static void Test_FieldSetGroup_TORLENOExtractor_Full_XSF()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder_TORLENOExtractor_Full"));
                  
                // Copies the shared table list with ToList before adding to it, so the
                // product-file table is not added to Test_TORLENOExtractor_Full_TableMapConfigs
                // itself.
                var tables = Test_TORLENOExtractor_Full_TableMapConfigs.ToList();
                // Only the local variable is new here; whether Test_ProductFileInfo_MapConfig
                // yields a separate object on each read depends on how that member is defined.
                var productFileInfo_tableyMapConfig = Test_ProductFileInfo_MapConfig;
                productFileInfo_tableyMapConfig.ShapeDirector = Test_ShapeDirector_ProductFileInfo;
                productFileInfo_tableyMapConfig.RowDirector = Test_RowDirector_ProductFileInfo;

                // Added after both directors are set, so the table in the list already carries
                // them when the delegate hands the list over.
                tables.Add(productFileInfo_tableyMapConfig);
                // XSF2CSV takes null first and third arguments, and the reader factory receives a
                // second parameter that it ignores, building the reader from the stream alone.
                XmlTetris.XSF2CSV(
                    null,
                    Path.Combine(path, "inputFolder_xsf_one"),
                    null,
                    Path.Combine(path, "outputFolder_TORLENOExtractor_Full"),
                    () => new TableClusterConfig()
                    {
                        Tables = tables
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(), (stream, src)=>new XmlFlowReader(XmlReader.Create(stream)));
            }

            /// <summary>
            /// Converts the XSF_IN folder with the general field-set tables, passing two extra
            /// numeric arguments that Test_FieldSetGroup_TORLENOExtractor_Full_XSF leaves out.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_XSF_100XSF1G()
            {
                var path = GetCasePath();
                 
                // This output folder is kept apart from the one used by
                // Test_FieldSetGroup_TORLENOExtractor_Full_XSF, so the two full extracts do not write
                // into the same place.
                CreateNewFolder(Path.Combine(path, "XSF_CSV_TORLENOExtractor_Full"));
                  
                XmlTetris.XSF2CSV(
                    null,
                    Path.Combine(path, "XSF_IN"),
                    null,
                    Path.Combine(path, "XSF_CSV_TORLENOExtractor_Full"),
                    () => new TableClusterConfig()
                    {
                        Tables = Test_FieldSetGroup_TORLENOExtractor_Full_General
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(), (stream, src)=>new XmlFlowReader(XmlReader.Create(stream)),
                    100000, 1000000);
            }


            /// <summary>
            /// XML conversion of inputFolder with the single shared SystemSoftwareFile table and
            /// the TORLENO puzzle config.
            /// </summary>
            public static void Test_SystemSoftwareFile()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            Test_SystemSoftwareFile_MapConfig            
                        }
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig());
            } 
            /// <summary>
            /// Same conversion as Test_SystemSoftwareFile, but the table config comes from the
            /// factory method and its third field gets a destination length limit of 10.
            /// </summary>
            public static void Test_SystemSoftwareFile_FileName10CharsLimit()
            {
                var path = GetCasePath();

                // No CreateNewFolder call precedes this run, so whatever that method prepares for
                // the other tests is not done here.
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () =>
                    {
                        // Called inside the delegate, so the config is built again on each
                        // invocation of the delegate.
                        var mapConfig = Factor_Test_SystemSoftwareFile_MapConfig();
                        // Index 2 is the third entry of Fields, so the factory must return at
                        // least three fields or this line throws ArgumentOutOfRangeException.
                        mapConfig.Fields[2].DestMaxLength = 10;
                        return new TableClusterConfig
                        {
                            Tables = new List<TableMapConfig>()
                            {
                                mapConfig
                            }
                        };
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig());
            } 

            /// <summary>
            /// XML conversion of inputFolder with only the product-file table, without the shape
            /// and row directors that the full XSF test attaches.
            /// </summary>
            public static void Test_ProductFileInfo()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            Test_ProductFileInfo_MapConfig            
                        }
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig());
            }
            /// <summary>
            /// Runs the shared AddRemove table list over the sqsacovn60 input; that path is handed
            /// to XML2CSV as the input location.
            /// </summary>
            public static void Test_AddRemove_sqsacovn60()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder_sqsacovn60-00163E5B54B5.xsf"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = Test_TORLENOExtractor_AddRemove_TableMapConfigs
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig());
            }
            /// <summary>
            /// Converts the same input as Test_AddRemove_sqsacovn60 but with a single hand-written
            /// table that reads the hwOSInstalledApp fields.
            /// </summary>
            public static void Test_AddRemove_sqsacovn60_hwOSInstalledAppDescription()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // The TORLENO puzzle config is kept in a local so the table below maps onto the same
                // setup as the full AddRemove run.
                var puzzConfig = XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig();
                 
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder_sqsacovn60-00163E5B54B5.xsf"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig()
                            {
                                // Unlike the StackJoin tables, the name is a fixed literal; the
                                // six fields map source names to output columns, including the
                                // @SrcUriIndex1Based source mapped to ResourceID.
                                Name = "AddRemove",
                                Fields = new List<FieldMapConfig>()
                                {
                                    new FieldMapConfig(){Source = @"@SrcUriIndex1Based",Desire = "ResourceID"},
                                    new FieldMapConfig(){Source = @"hwOSInstalledAppProductCode",Desire = "ProdID"},
                                    new FieldMapConfig(){Source = @"hwOSInstalledAppDescription",Desire = "DisplayName"},
                                    new FieldMapConfig(){Source = @"hwOSInstalledAppPublisher",Desire = "Publisher"},
                                    new FieldMapConfig(){Source = @"hwOSInstalledAppVersion",Desire = "Version"},
                                    new FieldMapConfig(){Source = @"InstallDate",Desire = "InstallDate"}
                                }
                            }
                        }
                    },
                    puzzConfig);
            }
            /// <summary>
            /// xsf => csv, folder to folder
            /// </summary>
            public static void Test_SystemSoftwareFile_XSF_100XSF1G()
            {
                // Single-table XSF run that reuses the shared SystemSoftwareFile config over the
                // XSF_IN folder.
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // The argument order matches the other XSF2CSV calls, including the two null slots
                // and the stream-only reader factory.
                XmlTetris.XSF2CSV(
                    null,
                    Path.Combine(path, "XSF_IN"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            Test_SystemSoftwareFile_MapConfig            
                        }
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(), (stream, src)=>new XmlFlowReader(XmlReader.Create(stream)));
            }

            /// <summary>
            /// Product-file counterpart of the SystemSoftwareFile XSF run, with the same input and
            /// output folders.
            /// </summary>
            public static void Test_ProductFileInfo_XSF_100XSF1G()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                XmlTetris.XSF2CSV(
                    null,
                    Path.Combine(path, "XSF_IN"),
                    null,
                    Path.Combine(path, "outputFolder"),
                    () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig>()
                        {
                            Test_ProductFileInfo_MapConfig            
                        }
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig(), (stream, src) => new XmlFlowReader(XmlReader.Create(stream)));
            }




            /// <summary>
            /// XML counterpart of the full extractor run: it converts inputFolder_xml with
            /// Test_TORLENOExtractor_Full_TableMapConfigs as given, without appending the
            /// product-file table.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder_TORLENOExtractor_Full"));

                // The output folder name matches the one used by
                // Test_FieldSetGroup_TORLENOExtractor_Full_XSF under the same case path.
                ProviderXmlTetris.XML2CSV(
                    Path.Combine(path, "inputFolder_xml"),
                    null,
                    Path.Combine(path, "outputFolder_TORLENOExtractor_Full"),
                    () => new TableClusterConfig()
                    {
                        Tables = Test_TORLENOExtractor_Full_TableMapConfigs
                    },
                    XmlTetrisUnitTest1_TORLENO_SpecTuning.FactoryTORLENOPuzzleConfig());
            }

        }
    }
}
