/*
 * Runs XML and XSF to CSV table extractions over case folders. Each run builds a fresh puzzle
 * config and hands a table list to XSF2CSV or XML2CSV. One shape director is shared by the
 * ProductFileInfo, SystemSoftwareFile and EXE_MASTER tables. It tracks, per source, whether the
 * current file name ends in .exe and skips every shape of other files. It also expands each
 * verinfo value into a name-qualified shape. On each new file@name it stamps the pending rows with
 * a numeric id from a map kept in the cluster status, then completes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Concurrent;

using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.CrossFireTetris;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.API.TORLENO.AbstractCollider.TableProvidoes;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static class XmlTetrisUnitTest1_TORLENO_SpecTuning
        {
            /// <summary>
            /// Each call returns a new config, so a test can change IsCloseSingleElement on its own
            /// copy without touching other runs; IsAsCloseChild is always set.
            /// </summary>
            public static PuzzleConfig FactoryTORLENOPuzzleConfig()
            {
                var puzzleConfig = new PuzzleConfig { IsAsCloseChild = true };
                return puzzleConfig;
            }

            /// <summary>
            /// Converts the XSF inputs in the XSF_IN case folder with the shared spec-tuned table
            /// array. Each input stream is wrapped in an XmlFlowReader over XmlReader.Create, and
            /// the second lambda argument is not used.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_XSF_100XSF1G_SpecTuning()
            {
                string casePath = XmlTetrisUnitTest1.GetCasePath();
                XmlTetrisUnitTest1.CreateNewFolder(Path.Combine(casePath, "XSF_CSV_TORLENOExtractor_Full_SpecTuning"));

                var puzzleConfig = FactoryTORLENOPuzzleConfig();
                // Every run in this class switches this off except
                // Test_SystemSoftwareFile_SpecTuning_ExeTheLastPuzzle, which keeps the factory
                // default.
                puzzleConfig.IsCloseSingleElement = false;

                XSF2CSV(null, Path.Combine(casePath, "XSF_IN"), null, Path.Combine(casePath, "XSF_CSV_TORLENOExtractor_Full_SpecTuning")
                      , () => new TableClusterConfig { Tables = XmlTetris.XmlTetrisUnitTest1_TORLENO_SpecTuning.Test_FieldSetGroup_TORLENOExtractor_Full_SpecTuning }
                      , puzzleConfig
                      , (stream, src) => new XmlFlowReader(System.Xml.XmlReader.Create(stream))
                );
            }

            /// <summary>
            /// Uses the same tables and config as the XSF run, but reads plain XML from inputFolder
            /// through the XML2CSV entry point, which takes no reader factory.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_SpecTuning()
            {
                string casePath = XmlTetrisUnitTest1.GetCasePath();
                XmlTetrisUnitTest1.CreateNewFolder(Path.Combine(casePath, "outputFolder_TORLENOExtractor_Full_SpecTuning"));

                var puzzleConfig = FactoryTORLENOPuzzleConfig();
                puzzleConfig.IsCloseSingleElement = false;

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder"), null, Path.Combine(casePath, "outputFolder_TORLENOExtractor_Full_SpecTuning")
                    , () => new TableClusterConfig { Tables = 
                        XmlTetris.XmlTetrisUnitTest1_TORLENO_SpecTuning.Test_FieldSetGroup_TORLENOExtractor_Full_SpecTuning }, puzzleConfig);
            }

            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_SpecTuning_5XSF()
            {
                string casePath = XmlTetrisUnitTest1.GetCasePath();
                XmlTetrisUnitTest1.CreateNewFolder(Path.Combine(casePath, "outputFolder_TORLENOExtractor_Full_SpecTuning_5XSF"));

                var puzzleConfig = FactoryTORLENOPuzzleConfig();
                puzzleConfig.IsCloseSingleElement = false;

                // The source is a fixed absolute folder rather than one under the case path, so
                // this run only finds input where that folder exists; output still goes under the
                // case path.
                string srcPath = Path.Combine(new[] { @"D:\tester\MsNet4_MOVEUP\Portal20140604\Lab\XSFxml2TableCSV\XmlTetrisTestCases", "inputFolder_xsf_case2" });

                XSF2CSV(null, srcPath, null, Path.Combine(casePath, "outputFolder_TORLENOExtractor_Full_SpecTuning_5XSF")
                     , () => new TableClusterConfig { Tables = XmlTetris.XmlTetrisUnitTest1_TORLENO_SpecTuning.Test_FieldSetGroup_TORLENOExtractor_Full_SpecTuning }
                     , puzzleConfig
                     , (stream, src) => new XmlFlowReader(System.Xml.XmlReader.Create(stream))
                );
            }

            /// <summary>
            /// Builds its table list inside the factory lambda, so every call yields new table
            /// configs. The list holds the base TORLENO configs plus a skipped EXE_MASTER table and
            /// two tables that name it as ShadowCopy.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup_TORLENOExtractor_Full_SpecTuning_5XSF_InheritTable_E_F()
            {
                string casePath = XmlTetrisUnitTest1.GetCasePath();

                var puzzleConfig = FactoryTORLENOPuzzleConfig();
                puzzleConfig.IsCloseSingleElement = false;

                XSF2CSV(null, Path.Combine(casePath, "inputFolder_xsf"), null, Path.Combine(casePath, "outputFolder_TORLENOExtractor_Full_SpecTuning_5XSF")
                      , () =>
                      {
                          // ToList gives a separate list, so adding the three tables below leaves
                          // the base sequence unchanged.
                          List<TableMapConfig> tables = XmlTetrisUnitTest1.Test_FactorTORLENOExtractor_Full_TableMapConfigs().ToList();

                          // define "EXE_MASTER"
                          // 1:N(parent+1(EXE_MASTER):file)
                          var ExeInfo = new TableMapConfig
                          {
                              Name = "EXE_MASTER"
                              ,
                              IsSkipOutput = true
                              ,
                              Fields = new List<FieldMapConfig>() { 
                                          //ProductFileInfo
                                          new FieldMapConfig { Source = "@FileId",          Desire = "FileID",               AdditionChildOfShape = "file",  }
                                        , new FieldMapConfig { Source = "file@name",        Desire = "FileName"              }
                                        , new FieldMapConfig { Source = "verinfo@name",     Desire = "",       IsShapeInvisibleInRow = true }
                                        , new FieldMapConfig { Source = "verinfo@value",    Desire = "",       IsShapeInvisibleInRow = true }
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"File Description\"]",      Desire = "FileDescription",  AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"File Version\"]",          Desire = "FileVersion",      AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "file@size",        Desire = "FileSize",         AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"Company Name\"]",          Desire = "CompanyName",      AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"Product Name\"]",          Desire = "ProductName",      AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"Product Version\"]",       Desire = "ProductVersion",   AdditionChildOfShape = "file",}
                                        , new FieldMapConfig { Source = "verinfo@value[@name=\"Language Code\"]",         Desire = "ProductLanguage",  AdditionChildOfShape = "file",}
                                      }
                          };
                          // The verinfo@value[@name="..."] sources above can only match shapes
                          // that this director commits, built from each row's verinfo@name;
                          // RowDirector is cleared so that only the director is set.
                          ExeInfo.ShapeDirector = XmlTetrisUnitTest1_TORLENO_SpecTuning.Test_ShapeDirector_ProductFileInfo_SpecTuning;
                          ExeInfo.RowDirector = null;
                          tables.Add(ExeInfo);

                          // define "ProductFileInfo"
                          // (file:file) 1:1
                          var ProductFileInfo = new TableMapConfig
                          {
                              Name = "ProductFileInfo",
                              ShadowCopy = "EXE_MASTER",
                              Fields = new List<FieldMapConfig>() { 
                                          //ProductFileInfo

                                          //[FileID]  bigint  not null,
                                          new FieldMapConfig{Desire = "FileID"                   , ClusterShapeKeyName="ProductFileInfo_FileID"}
                                          //[FileName]  nvarchar(512)  not null,
                                        , new FieldMapConfig{Desire = "FileName"                 }
                                          //[FileStatusID]  int  not null,
                                        , new FieldMapConfig{Desire = "",  IsShapeInvisibleInRow = true}
                                          //[FullPath]  nvarchar(512)  not null,
                                        , new FieldMapConfig{Desire = "",  IsShapeInvisibleInRow = true}
                                          //[FileDescription]  nvarchar(512) ,
                                        , new FieldMapConfig{Desire = "FileDescription"          }
                                          //[FileVersion]  nvarchar(64) ,
                                        , new FieldMapConfig{Desire = "FileVersion"              }
                                          //[FileSize]  bigint ,
                                        , new FieldMapConfig{Desire = "FileSize"                 }
                                          //[CompanyName]  nvarchar(512) ,
                                        , new FieldMapConfig{Desire = "CompanyName"              }
                                          //[ProductName]  nvarchar(512) ,
                                        , new FieldMapConfig{Desire = "ProductName"              }
                                          //[ProductVersion]  nvarchar(64) ,
                                        , new FieldMapConfig{Desire = "ProductVersion"           }
                                          //[ProductLanguage]  nvarchar(8) ,
                                        , new FieldMapConfig{Desire = "ProductLanguage"          }
                                      }
                          };

                          // define "SystemSoftwareFile"
                          // (file:symbol) 1:N
                          var SystemSoftwareFile = new TableMapConfig
                          {
                              Name = "SystemSoftwareFile",
                              ShadowCopy = "EXE_MASTER",
                              Fields = new List<FieldMapConfig>() { 
                                          //SystemSoftwareFile
                                          new FieldMapConfig{Desire = "FileID"},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = "", IsShapeInvisibleInRow = true},
                                          new FieldMapConfig{Desire = "", IsShapeInvisibleInRow = true},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                          new FieldMapConfig{Desire = ""},
                                      }
                          };

                          // EXE_MASTER, ProductFileInfo and SystemSoftwareFile each list eleven
                          // fields, with the two hidden ones in third and fourth place, so their
                          // positions line up field for field.
                          tables.Add(ProductFileInfo);
                          tables.Add(SystemSoftwareFile);
                          // The new TableClusterConfig wraps this same list, which now holds the
                          // base configs followed by the three tables defined here.
                          return new TableClusterConfig { Tables = tables };
                      }
                      , puzzleConfig
                      , (stream, src) => new XmlFlowReader(System.Xml.XmlReader.Create(stream))
                );
            }

            /// <summary>
            /// Runs only the SystemSoftwareFile table, with the spec-tuned director and no
            /// RowDirector, over its own input folder. IsCloseSingleElement keeps the factory
            /// default, and the two trailing numbers are passed to XML2CSV as given.
            /// </summary>
            public static void Test_SystemSoftwareFile_SpecTuning_ExeTheLastPuzzle()
            {
                string casePath = XmlTetrisUnitTest1.GetCasePath();
                XmlTetrisUnitTest1.CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                var puzzleConfig = FactoryTORLENOPuzzleConfig();

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_TORLENO_SystemSoftwareFile_SpecTuning_ExeTheLastPuzzle")
                                                , null, Path.Combine(casePath, "outputFolder")
                                                , () => new TableClusterConfig
                                                {
                                                    Tables = new List<TableMapConfig> { new Func<TableMapConfig>(() => {
                                                                            // The inline Func only lets the config be fetched
                                                                            // and adjusted inside the collection initializer; it
                                                                            // runs once per factory call.
                                                                            var MSet = XmlTetrisUnitTest1.Factor_Test_SystemSoftwareFile_MapConfig();
                                                                            MSet.ShapeDirector = XmlTetrisUnitTest1_TORLENO_SpecTuning.Test_ShapeDirector_ProductFileInfo_SpecTuning;
                                                                            MSet.RowDirector = null;
                                                                            return MSet;
                                                                    }).Invoke()
                                                }
                                                }, puzzleConfig, 1000, 10000);
            }

            /// <summary>
            /// These key prefixes pick the values that make up a file's identity: the file
            /// attributes plus the name-qualified verinfo shapes. The raw verinfo@name and
            /// verinfo@value entries are excluded, because neither starts with "verinfo@value[".
            /// </summary>
            private static readonly string[] Test_ShapeDirector_ProductFileInfo_SpecTuning_FileIdTokenFlags = new[] { "file@", "verinfo@value[" };

            /// <summary>
            /// Returns SkipShape for every shape of a file whose name is not an .exe and
            /// CommitShape otherwise. It reads and writes the "@.exe" flag in sourceStatus and the
            /// id map in clusterStatus.
            /// </summary>
            public static readonly PuzzleBox.ShapeDirector Test_ShapeDirector_ProductFileInfo_SpecTuning =
                (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) =>
                {
                    var rowValues = falloutRow.ShapeValueMap;
                    // The flag defaults to false for each source, so any shape seen before the
                    // first file@name is skipped.
                    if (!sourceStatus.ContainsKey("@.exe"))
                        sourceStatus.Add("@.exe", false);

                    // A file@name shape opens a new file, so rows still pending from the previous
                    // file are finalised here, before the flag is recomputed.
                    if (shape == "file@name")
                    {
                        // ToArray takes a snapshot because rows are removed from Incompletes
                        // inside the loop.
                        foreach (var row in box.Incompletes.ToArray())
                        {
                            // Rows without a file name are not completed; the Remove below simply
                            // drops them.
                            if (!string.IsNullOrEmpty(row.ShapeValueMap["file@name"]))
                            {
                                var builder = new StringBuilder();
                                // The key is the plain concatenation of the matching values in the
                                // map's enumeration order. For example, values a.exe, 100 and 1.0
                                // give "a.exe1001.0", and a later row with the same values gets
                                // the same id.
                                foreach (var item in row.ShapeValueMap.Where(item => Test_ShapeDirector_ProductFileInfo_SpecTuning_FileIdTokenFlags.Any(flag => item.Key.StartsWith(flag))))
                                    builder.Append(item.Value);
                                string fileKey = builder.ToString();

                                IDictionary<string, int> fileIdMap;
                                // The map is kept in clusterStatus so ids carry across calls that
                                // share that status. Creating it under a lock on clusterStatus
                                // stops two concurrent callers from adding it twice.
                                lock (clusterStatus)
                                {
                                    if (!clusterStatus.ContainsKey("@ProductFileInfo_FileIdMap"))
                                        clusterStatus.Add("@ProductFileInfo_FileIdMap", new Dictionary<string, int>());
                                    fileIdMap = (IDictionary<string, int>)clusterStatus["@ProductFileInfo_FileIdMap"];
                                }
                                int fileId;
                                // Ids run from 1 in order of first sight: the first new key gets
                                // 1, the next new key 2, and a repeated key gets its earlier id
                                // back. The lock keeps the Count read and the Add together.
                                lock (fileIdMap)
                                {
                                    if (!fileIdMap.ContainsKey(fileKey))
                                        fileIdMap.Add(fileKey, fileIdMap.Count + 1);
                                    fileId = fileIdMap[fileKey];
                                }

                                // The id goes under @FileId, the source that EXE_MASTER maps to
                                // FileID, before completeRow hands the row on.
                                row.WriteValue("@FileId", fileId.ToString(), true);
                                completeRow(row);
                            }
                            // Every snapshot row leaves Incompletes, whether it was completed or
                            // not.
                            box.Incompletes.Remove(row);
                        }
                        // The flag is set after the earlier rows are flushed, so it applies to the
                        // file that this file@name starts. Matching ignores case, so ".EXE" is
                        // matched too.
                        sourceStatus["@.exe"] = value != null && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
                    }

                    // Every shape of a file whose name does not end in .exe is skipped, including
                    // that file's own file@name.
                    if (!(bool)sourceStatus["@.exe"])
                        return PuzzleBox.ShapeRouting.SkipShape;

                    // Adds a second shape whose name carries the row's current verinfo@name, so
                    // verinfo@name must already be in the falloutRow map. For example, name File
                    // Version with value 1.0 commits verinfo@value[@name="File Version"] = 1.0;
                    // the plain shape is still committed below.
                    if (shape == "verinfo@value")
                        commitShape(string.Format("verinfo@value[@name=\"{0}\"]", rowValues["verinfo@name"]), value);

                    return PuzzleBox.ShapeRouting.CommitShape;
                };

            /// <summary>
            /// Built once at type initialisation and shared by every run that uses it. It must stay
            /// below the director field: static initialisers run in text order, and an earlier
            /// position would capture a null director.
            /// </summary>
            private static readonly TableMapConfig[] Test_FieldSetGroup_TORLENOExtractor_Full_SpecTuning = new Func<TableMapConfig[]>(() =>
            {
                // ToList copies the base configs into a new list, so the additions below stay
                // local to this array.
                List<TableMapConfig> tables = XmlTetrisUnitTest1.Test_TORLENOExtractor_Full_TableMapConfigs.ToList();

                var productFileInfo = XmlTetrisUnitTest1.Factor_Test_ProductFileInfo_MapConfig();
                // Both tables get the same director instance, so they read the same "@.exe" flag
                // key and the same "@ProductFileInfo_FileIdMap" key.
                productFileInfo.ShapeDirector = Test_ShapeDirector_ProductFileInfo_SpecTuning;
                productFileInfo.RowDirector = null;
                tables.Add(productFileInfo);

                var systemSoftwareFile = XmlTetrisUnitTest1.Factor_Test_SystemSoftwareFile_MapConfig();
                systemSoftwareFile.ShapeDirector = Test_ShapeDirector_ProductFileInfo_SpecTuning;
                systemSoftwareFile.RowDirector = null;
                tables.Add(systemSoftwareFile);

                // The resulting array and its config objects are reused by every run; the factory
                // lambdas only wrap them in a new TableClusterConfig.
                return tables.ToArray();
            }).Invoke();
        }
    }
}
