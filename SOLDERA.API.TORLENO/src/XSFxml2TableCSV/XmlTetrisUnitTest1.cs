/*
 * Static test drivers that run XML and XSF input folders through the table-mapping converters into
 * CSV output folders, with one hard-coded mapping per test. Most drivers follow the same path:
 * GetCasePath finds the test-case root, CreateNewFolder makes sure the output folder exists, and
 * then XML2CSV or XSF2CSV is called with a factory that builds a TableClusterConfig. Each
 * TableMapConfig names one output table and lists FieldMapConfig pairs that map a Source name to a
 * Desire column name. The last two drivers skip the converters. They build a
 * PuzzleBoxShapeSourceCluster by hand, fill one box with rows and drain it through OutGoing.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.API.TORLENO.AbstractCollider.CrossFireTetris;
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// Builds the test-case root from the running assembly's file location, so the cases
            /// must sit in a folder tree beside the built assembly.
            /// </summary>
            public static string GetCasePath()
            {
                // Location is the full path of the assembly file itself, not its directory, which
                // is why the next line steps up with a ".." segment.
                var asm=System.Reflection.Assembly.GetExecutingAssembly().Location;

                // Path.Combine only joins strings and does not resolve "..". For example,
                // "C:\bin\App.dll" becomes
                // "C:\bin\App.dll\..\SOLDERA.API.TORLENO\XSFxml2TableCSV\XmlTetrisTestCases", and
                // the file system resolves that to "C:\bin\SOLDERA.API.TORLENO\...". The
                // separators are backslashes, so the relative part is written for Windows paths.
                return Path.Combine(Path.Combine(asm,@"..\"), @"SOLDERA.API.TORLENO\XSFxml2TableCSV\XmlTetrisTestCases");
            }
            /// <summary>
            /// Makes sure a folder exists before a converter writes into it;
            /// Directory.CreateDirectory also creates any missing parent folders along the path.
            /// </summary>
            public static void CreateNewFolder(string path)
            {
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            
            /// <summary>
            /// Maps a single Source, hwCPUCacheDescription, from the plain "inputFolder" cases into
            /// one table.
            /// </summary>
            public static void TestOneFieldWithMultiRoot()
            {
                var path = GetCasePath();

                // The output folder is created before the call, so the converter does not have to
                // create it.
                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // The type is written out with its full namespace because, inside this nested
                // class, a bare XmlTetris would bind to the enclosing XmlTetris partial class and
                // not to the one in AbstractCollider.TetrisProviders. The second argument is
                // passed as null, and the last three numbers are the same in every XML2CSV call
                // here.
                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         // The config is handed over as a factory delegate, so a new
                         // TableClusterConfig is built each time the converter invokes it and not
                         // once up front.
                         return new TableClusterConfig()
                         {
                             Tables=new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // Name is the table's identifier. Desire is the column name given
                                 // to the value found under Source.
                                 Name="TestOneFieldWithMultiRoot",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , 1000
                     , 10000
                     , 20
                     );
            }


            /// <summary>
            /// Same shape as the single-field test, but it reads its own input folder and maps two
            /// Sources, hwCPUStepping and hwCPUCacheDescription.
            /// </summary>
            public static void TestOneFieldWithMultiRoot_OneRootPreviousSibling_FinePaths_Small()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // The input folder name here differs from the next test's only by the trailing
                // "_FinePaths". The two tests use identical field lists, so they differ only in
                // input data and table name.
                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder_OneFieldWithMultiRoot_OneRootSillingOfThe1st_FinePaths")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="TestOneFieldWithMultiRoot_OneRootPreviousSibling_FinePaths_Small",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUStepping",Desire="CPUStepping"},
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(),1000,10000,20);
            }

            /// <summary>
            /// Same two-field mapping as the previous test, run against the input folder without
            /// the "_FinePaths" suffix.
            /// </summary>
            public static void TestOneFieldWithMultiRoot_OneRootPreviousSibling_Small()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder_OneFieldWithMultiRoot_OneRootSillingOfThe1st")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="TestOneFieldWithMultiRoot_OneRootPreviousSibling_Small",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUStepping",Desire="CPUStepping"},
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(),1000,10000,20);
            }


            /// <summary>
            /// Goes back to the shared "inputFolder" and adds a third Source, hwCPUPhysicalId, to
            /// the two CPU fields.
            /// </summary>
            public static void TestOneFieldWithMultiRoot_OneRootPreviousSibling_OneRootNextSibling()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="TestOneFieldWithMultiRoot_OneRootPreviousSibling_OneRootNextSibling",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUStepping",Desire="CPUStepping"},
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"},
                                     new FieldMapConfig(){Source="hwCPUPhysicalId",Desire="CPUPhysicalId"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(), 1000, 10000, 20);
            }

            /// <summary>
            /// Extends the three-field mapping with a fourth entry whose Source contains an "@"
            /// segment, hwCPUType@value. It is the first Source in this file written that way.
            /// </summary>
            public static void OneFieldWithMultiRoot_OneRootPreviousSibling_OneRootNextSibling_OneRootPreviousSiblingAttr()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // The table name starts with "Test" even though the method name
                                 // does not, so output named after this table carries the longer
                                 // name.
                                 Name="TestOneFieldWithMultiRoot_OneRootPreviousSibling_OneRootNextSibling_OneRootPreviousSiblingAttr",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUStepping",Desire="CPUStepping"},
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"},
                                     new FieldMapConfig(){Source="hwCPUPhysicalId",Desire="CPUPhysicalId"},
                                     new FieldMapConfig(){Source="hwCPUType@value",Desire="CPUType"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(), 1000, 10000, 20);
            }

            /// <summary>
            /// Maps the shared field list LargeFieldSet01 over the plain "inputFolder" through the
            /// XML converter.
            /// </summary>
            public static void Test_b1osacovn18_00163E7E060E_LargeFieldSet01()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // LargeFieldSet01 is a member of this partial class declared
                                 // elsewhere in it. The same list is reused by several drivers
                                 // below, so changing it changes all of them.
                                 Name="Test_b1osacovn18_00163E7E060E_LargeFieldSet01",
                                 Fields=LargeFieldSet01
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(), 1000, 10000, 20);
            }



            /// <summary>
            /// Builds two tables from the "inputFolder_NameInsideName" input. Both tables read the
            /// same Sources, "a" and "b", and write them under different Desire names.
            /// </summary>
            public static void Test2Tables_SameArchiculture()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder_NameInsideName")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // The Stack01 and Stack02 tables differ only in their names and
                                 // Desire prefixes ("01" against "02"). This lets the same Sources
                                 // feed more than one table in a single run.
                                 Name="Test2Tables_SameArchiculture_Stack01",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="a",Desire="01a"},
                                     new FieldMapConfig(){Source="b",Desire="01b"}
                                 }
                             },
                            new TableMapConfig(){
                                 Name="Test2Tables_SameArchiculture_Stack02",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="a",Desire="02a"},
                                     new FieldMapConfig(){Source="b",Desire="02b"}
                                 }
                             }

                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(), 1000, 10000, 20);
            }



            /// <summary>
            /// The XSF counterpart of the LargeFieldSet01 driver. It reads "inputFolder_xsf_one"
            /// and writes to "outputFolder", the same folder the XML drivers use.
            /// </summary>
            public static void Test_b1osacovn18_00163E7E060E_LargeFieldSet01_XSF()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                // Called unqualified, so XSF2CSV binds to the enclosing XmlTetris class. The first
                // and third arguments are null, the input folder is second and the output folder
                // fourth. A reader factory comes before the three numbers used in every call here.
                XmlTetris.XSF2CSV(null
                     , Path.Combine(path, "inputFolder_xsf_one")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="Test_b1osacovn18_00163E7E060E_LargeFieldSet01_XSF",
                                 Fields=LargeFieldSet01
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig(), (stream, src) =>
                     {
                         // The factory ignores src and wraps a fresh XmlReader over the stream it
                         // is given, so each stream gets its own reader.
                         return new XmlFlowReader(XmlReader.Create(stream));
                     }, 1000, 10000, 20);
            }

            /// <summary>
            /// Runs the single-field mapping through the XSF path. Its table name matches the XML
            /// single-field test, but output goes to "outputFolder_xsf".
            /// </summary>
            public static void TestOneFieldWithMultiRoot_XSF()
            {
                var path = GetCasePath();

                // XSF drivers from here on write to "outputFolder_xsf", so it is created
                // separately from "outputFolder".
                CreateNewFolder(Path.Combine(path, "outputFolder_xsf"));

                XmlTetris.XSF2CSV(null
                     , Path.Combine(path, "inputFolder_xsf")
                     , null
                     , Path.Combine(path, "outputFolder_xsf")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="TestOneFieldWithMultiRoot",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , (stream, src) =>
                     {
                         return new XmlFlowReader(XmlReader.Create(stream));
                     }
                     , 1000
                     , 10000
                     , 20
                     );
            }


            /// <summary>
            /// Maps LargeFieldSet01 over all of "inputFolder_xsf" into one table. It passes an
            /// extra ParallelOptions with MaxDegreeOfParallelism set to 1 after the three numbers,
            /// which caps the parallel work started with these options at one at a time.
            /// </summary>
            public static void Test_MultiInputOneOutput_LargeFieldSet01_XSF_MDOP1()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder_xsf"));

                XmlTetris.XSF2CSV(null
                     , Path.Combine(path, "inputFolder_xsf")
                     , null
                     , Path.Combine(path, "outputFolder_xsf")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="Test_MultiInputOneOutput_LargeFieldSet01_XSF_MDOP1",
                                 Fields=LargeFieldSet01
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , (stream, src) =>
                     {
                         return new XmlFlowReader(XmlReader.Create(stream));
                     }
                     , 1000
                     , 10000
                     , 20
                     , new ParallelOptions(){ MaxDegreeOfParallelism=1}
                     );
            }

            /// <summary>
            /// Identical to the MDOP1 driver except for the table name and the missing
            /// ParallelOptions argument. The call therefore runs with whatever XSF2CSV uses when no
            /// options are given.
            /// </summary>
            public static void Test_MultiInputOneOutput_LargeFieldSet01_XSF_MDOPA()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder_xsf"));

                XmlTetris.XSF2CSV(null
                     , Path.Combine(path, "inputFolder_xsf")
                     , null
                     , Path.Combine(path, "outputFolder_xsf")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 Name="Test_MultiInputOneOutput_LargeFieldSet01_XSF_MDOPA",
                                 Fields=LargeFieldSet01
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , (stream, src) =>
                     {
                         return new XmlFlowReader(XmlReader.Create(stream));
                     }
                     , 1000
                     , 10000
                     , 20
                     );
            }

            /// <summary>
            /// Reads "inputFolder_xsf" into three tables in one call. hwCPUPhysicalId appears in
            /// both the first and second tables, so one Source can feed several tables.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FieldSetGroup01_XSF()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder_xsf"));

                XmlTetris.XSF2CSV(null
                     , Path.Combine(path, "inputFolder_xsf")
                     , null
                     , Path.Combine(path, "outputFolder_xsf")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // The three tables split the fields by topic: CPU fields in _01,
                                 // CPU id, type and asset user in _02, and OS fields in _03.
                                 Name="Test_MultiInputMultiOutput_FieldSetGroup01_01_XSF",
                                   Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUStepping",Desire="CPUStepping"},
                                     new FieldMapConfig(){Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"},
                                     new FieldMapConfig(){Source="hwCPUPhysicalId",Desire="CPUPhysicalId"}
                                 }
                             },
                               new TableMapConfig(){
                                 Name="Test_MultiInputMultiOutput_FieldSetGroup01_02_XSF",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwCPUPhysicalId",Desire="CPUPhysicalId"},
                                     new FieldMapConfig(){Source="hwCPUType@value",Desire="CPUType"},
                                     new FieldMapConfig(){Source="hwAssetUserFullName",Desire="AssetUserFullName"}
                                 }
                             },
                               new TableMapConfig(){
                                 Name="Test_MultiInputMultiOutput_FieldSetGroup01_03_XSF",
                                  Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwOSLocaleData",Desire="OSLocaleData"},
                                     new FieldMapConfig(){Source="hwOSEnvironmentValue",Desire="OSEnvironmentValue"},
                                     new FieldMapConfig(){Source="hwOSInstalledAppVersion",Desire="OSInstalledAppVersion"}
                                 }
                             }
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , (stream, src) =>
                     {
                         return new XmlFlowReader(XmlReader.Create(stream));
                     }
                     , 1000
                     , 10000
                     , 20
                     );
            }

            /// <summary>
            /// Every Source ends in "_Miss" while the Desire names stay as in the FieldSetGroup
            /// driver. It uses the XML path over "inputFolder".
            /// </summary>
            public static void Test_MissMapping()
            {
                var path = GetCasePath();

                CreateNewFolder(Path.Combine(path, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(path, "inputFolder")
                     , null
                     , Path.Combine(path, "outputFolder")
                     , () =>
                     {
                         return new TableClusterConfig()
                         {
                             Tables = new List<TableMapConfig>(){
                             new TableMapConfig(){
                                 // Only the Source names carry the "_Miss" suffix. The Desire
                                 // column names are unchanged from the names used elsewhere in
                                 // this file.
                                 Name="Test_MissMapping",
                                 Fields=new List<FieldMapConfig>(){
                                     new FieldMapConfig(){Source="hwOSLocaleData_Miss",Desire="OSLocaleData"},//we may have a minor change and missing some fields..not want to lose everything.
                                     new FieldMapConfig(){Source="hwOSEnvironmentValue_Miss",Desire="OSEnvironmentValue"},
                                     new FieldMapConfig(){Source="hwOSInstalledAppVersion_Miss",Desire="OSInstalledAppVersion"}
                                 }
                             },
                         }
                         };
                     }
                     , FactorySamplePuzzleConfig()
                     , 1000
                     , 10000
                     , 20
                     );
            }

            /// <summary>
            /// Drives PuzzleBoxShapeSourceCluster.OutGoing directly with 1000 prepared rows in one
            /// box, with no files read or written.
            /// </summary>
            public static void Test_OutGoing_OneTableOneSource_1000_100()
            {

                // Each key is a field name and its list holds the names of the boxes that receive
                // it. Here both "s01" and "s02" go only to "box01", which matches the single box
                // built below.
                Dictionary<string, IList<string>>
                    mappings = new Dictionary<string, IList<string>>()
                    {
                        {
                            "s01", new List<string>() { "box01" }
                        },
                        {
                            "s02", new List<string>() { "box01" }
                        }
                    };

                // The same array is passed twice to the PuzzleBox constructor and is reused for
                // every row added below, so box, rows and mappings all agree on the two fields.
                string[] fields = new string[] { "s01", "s02" };

                // All dictionary arguments are empty and the last two are null, so the box carries
                // only its name and its field list.
                var box01 = new PuzzleBox("box01", fields, fields, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, int>(), null,null);

                PuzzleBox[] boxes = new PuzzleBox[] { box01 };

                // One shape source wraps the single-box array. Its delegate returns a new
                // PuzzleBoxRow with no fields and an empty dictionary each time it is called.
                PuzzleBoxShapeSource[] shapes = new PuzzleBoxShapeSource[] {
                    new PuzzleBoxShapeSource(boxes,()=>{ return new PuzzleBoxRow(new string[]{},new Dictionary<string,string>());})
                };

                // The cluster takes the shapes, the field-to-box mappings and the sample config,
                // with null and 10000 as its last two arguments.
                PuzzleBoxShapeSourceCluster c1 = new PuzzleBoxShapeSourceCluster(
               shapes, mappings, FactorySamplePuzzleConfig(),null, 10000);

                // Rows go into box01.Completes after the cluster is built. The cluster holds this
                // same box through the shapes array, so OutGoing works on these 1000 rows.
                for (int i = 0; i < 1000; i++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(fields, new Dictionary<string, string>()));
                }

                // Sum is captured by the callback below and adds up r.Record.Count over every row
                // passed to it.
                long sum = 0;
                // The callback gets a first value it does not use and a sequence of rows. The
                // second argument, 100, divides the 1000 rows evenly (10 × 100), and null is
                // passed last.
                c1.OutGoing((s, rs) =>
                {
                    sum += rs.Sum(r => r.Record.Count);
                }
                , 100, null);
            }


            /// <summary>
            /// Same setup as the 1000_100 driver, with the same field mapping, one box and 1000
            /// rows.
            /// </summary>
            public static void Test_OutGoing_OneTableOneSource_1000_99()
            {

                Dictionary<string, IList<string>>
                    mappings = new Dictionary<string, IList<string>>()
                    {
                        {
                            "s01", new List<string>() { "box01" }
                        },
                        {
                            "s02", new List<string>() { "box01" }
                        }
                    };

                string[] fields = new string[] { "s01", "s02" };

                var box01 = new PuzzleBox("box01", fields, fields, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, string>() { }, new Dictionary<string, int>(), null,null);

                PuzzleBox[] boxes = new PuzzleBox[] { box01 };

                PuzzleBoxShapeSource[] shapes = new PuzzleBoxShapeSource[] {
                    new PuzzleBoxShapeSource(boxes,()=>{ return new PuzzleBoxRow(new string[]{},new Dictionary<string,string>());})
                };

                PuzzleBoxShapeSourceCluster c1 = new PuzzleBoxShapeSourceCluster(
               shapes, mappings, FactorySamplePuzzleConfig(),null, 10000);

                for (int i = 0; i < 1000; i++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(fields, new Dictionary<string, string>()));
                }

                long sum = 0;
                // Only the second argument changes, to 99. That value does not divide 1000 evenly:
                // 10 × 99 is 990, which leaves 10 rows over.
                c1.OutGoing((s, rs) =>
                {
                    sum += rs.Sum(r => r.Record.Count);
                }
                , 99, null);
            }
        }
    }
}
