/*
 * Runs a set of scenario methods that each convert a folder of XML input into CSV output through
 * XmlTetrisProvider.XML2CSV, using a single-table mapping. Every method takes the same path. It
 * resolves the case directory with GetCasePath and prepares an outputFolder beneath it with
 * CreateNewFolder. It then hands XML2CSV the input folder, the output folder, a delegate that
 * builds a TableClusterConfig, and a PuzzleConfig from FactorySamplePuzzleConfig. The table config
 * pairs a ShapeDirector with a list of Source-to-Desire field mappings;
 * CrossFireTetris.FactorShapeDirectorByShapeFilter builds the director from one predicate on the
 * shape name and one on its value. The methods differ only in input folder, table Name, the two
 * predicates, the field list, and whether IsAsCloseChild is switched on.
 */
using System;
using System.Collections.Generic;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;
using System.IO;
using XmlTetrisProvider = SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders.XmlTetris;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {
        public static partial class XmlTetrisUnitTest1
        {
            //Filter Effects in CrossFire for contacting the Parent with Child Filter 
            public static void TestStackJoin_Filter_Compensate_Twoward_Ahead()
            {
                // GetCasePath gives the root that both the input folder and the output folder are
                // joined onto with Path.Combine, so the case layout is fixed relative to that one
                // directory.
                string testDataPath = GetCasePath();
                // The output folder is prepared before the conversion, because XML2CSV is given
                // this same path as its destination. Every method in this class targets the same
                // outputFolder under the case path.
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                // The table config is passed as a lambda rather than a built object, so a
                // TableClusterConfig is only created when XML2CSV invokes the delegate, and a new
                // one each time. The PuzzleConfig goes in exactly as FactorySamplePuzzleConfig
                // returns it.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_Compensate_Twoward"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // The table Name repeats the method name. The name predicate
                                    // selects shape "c", and the value predicate checks only the
                                    // last character: "c1" and "21" pass, while "c2" and "12" do
                                    // not. Each of the three fields maps to a target of the same
                                    // name.
                                    Name = "TestStackJoin_Filter_Compensate_Twoward_Ahead",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "c"; } , (string value) => { return value.EndsWith ("1"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, FactorySamplePuzzleConfig());
            }
            /// <summary>
            /// Same input folder, fields and shape as the Ahead method. Only the Name and the value
            /// suffix differ, so the pair shows how the output changes when a different set of "c"
            /// values satisfies the filter.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Twoward_Behind()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                // Reads inputFolder_Compensate_Twoward, the folder shared with
                // TestStackJoin_Filter_Compensate_Twoward_Ahead.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_Compensate_Twoward"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // The suffix is now "2": "c2" passes, "c1" and "21" fail.
                                    Name = "TestStackJoin_Filter_Compensate_Twoward_Behind",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "c"; } , (string value) => { return value.EndsWith ("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, FactorySamplePuzzleConfig());
            }
            /// <summary>
            /// Repeats the Twoward pattern on inputFolder_Compensate_Cross. Again, Ahead and Behind
            /// differ only in the value suffix.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Cross_Ahead()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                // This input folder is also used by TestStackJoin_Filter_Compensate_Cross_Behind,
                // so those two methods differ only in their predicate and Name.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_Compensate_Cross"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Shape "c" with suffix "1", the same filter as the Twoward
                                    // Ahead method, so any difference between the two results
                                    // comes from the input folder.
                                    Name = "TestStackJoin_Filter_Compensate_Cross_Ahead",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "c"; } , (string value) => { return value.EndsWith ("1"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, FactorySamplePuzzleConfig());
            }
            /// <summary>
            /// Behind counterpart of the Cross Ahead method, reading the same input folder.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Cross_Behind()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_Compensate_Cross"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Suffix "2" on shape "c", matching the Twoward Behind filter.
                                    Name = "TestStackJoin_Filter_Compensate_Cross_Behind",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "c"; } , (string value) => { return value.EndsWith ("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, FactorySamplePuzzleConfig());
            }

            //Flat With Or Not
            public static void TestStackJoin_FilterFlatWithOrNot_Ahead_CloseChild()
            {
                // From here on, each method changes the PuzzleConfig before the call rather than
                // passing the factory's result straight through.
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                // The factory's PuzzleConfig is held in a local so that it can be modified before
                // XML2CSV receives it.
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                // This is set before the call because XML2CSV is handed this same instance. Every
                // remaining method in the class sets it to true.
                puzzleConfig.IsAsCloseChild = true;
                // Reads inputFolder_FilterFlatWithOrNot_Ahead, which no other method uses.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Ahead"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // The filter moves to shape "a". The IsNullOrEmpty test comes
                                    // first, and && short-circuits, so EndsWith never runs on
                                    // null, where it would throw NullReferenceException. Example:
                                    // "a1" passes, while "" and null fail without reaching
                                    // EndsWith.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_Ahead_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "a"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith ("1"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Uses the Behind input folder and filters the last field, "c", where the Ahead method
            /// filtered the first field, "a".
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_Behind_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Behind"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables = new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Suffix "3" with the same null-and-empty guard: "c3" and "13"
                                    // pass, "31" and null fail.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_Behind_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "c"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith ("3"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// This method and the three after it all read inputFolder_FilterFlatWithOrNot_Middle
            /// and filter on the middle shape "b". They vary only the value predicate and the Name.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleAhead_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                // The input folder is shared with the MiddleBehind, MiddleNone and MiddleWith
                // methods.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Guarded suffix "1" on "b": "b1" passes, "b3" and "" fail.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleAhead_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith ("1"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Same input and shape as MiddleAhead, with the suffix switched to "3".
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleBehind_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // "b3" passes. "b1" fails, and so do null and "", which the
                                    // guard rejects before EndsWith.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleBehind_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith ("3"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// The filter selects "b" by emptiness rather than by suffix.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleNone_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // True only for null or "", so only values of "b" with no
                                    // content satisfy it. It is the exact complement of the
                                    // MiddleWith predicate: every value meets exactly one of the
                                    // two.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleNone_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return string.IsNullOrEmpty(value); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Complement of MiddleNone, on the same input and shape.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleWith_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // True for any non-empty value, such as "x" or "b1". Null and
                                    // "" fail. No suffix is checked.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleWith_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return !string.IsNullOrEmpty(value); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Switches to inputFolder_FilterFlatWithOrNot_Middle_Full, still filtering on "b" with
            /// the CloseChild flag on.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFull_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                // The same Middle_Full folder is read again by
                // TestStackJoin_FilterFlatWithOrNot_MiddleFull_CloseChild_Compensate.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_Full"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Guarded suffix "2": "b2" passes, "b1" and null fail.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFull_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Reads the Middle_FullAttri input folder, with shape and field names carrying the
            /// "g@" prefix.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttri_CloseChild()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_FullAttri"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // The shape predicate and the field sources use the prefixed
                                    // names exactly as written: "g@b" matches only that full
                                    // string, so a bare "b" fails. Desire stays "a", "b" and "c",
                                    // so the target names match those of the unprefixed methods.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFullAttri_CloseChild",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "g@b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "g@a", Desire = "a" }, new FieldMapConfig { Source = "g@b", Desire = "b" }, new FieldMapConfig { Source = "g@c", Desire = "c" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Same input folder and filter as MiddleFull_CloseChild. The field list gains a fourth
            /// mapping, "d", so the two outputs differ only by that added field.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFull_CloseChild_Compensate()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_Full"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // The list holds four mappings, each to a target of the same
                                    // name. The filter is identical to the MiddleFull method.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFull_CloseChild_Compensate",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "a", Desire = "a" }, new FieldMapConfig { Source = "b", Desire = "b" }, new FieldMapConfig { Source = "c", Desire = "c" } ,new FieldMapConfig { Source = "d", Desire = "d" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// The prefixed counterpart of MiddleFull_CloseChild_Compensate, reading the FullAttri
            /// input.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttri_CloseChild_Compensate()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_FullAttri"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Adds "g@d" mapped to "d", so four targets are produced where
                                    // the MiddleFullAttri method had three.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFullAttri_CloseChild_Compensate",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "g@b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "g@a", Desire = "a" }, new FieldMapConfig { Source = "g@b", Desire = "b" }, new FieldMapConfig { Source = "g@c", Desire = "c" },new FieldMapConfig { Source = "g@d", Desire = "d" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// The config is identical to MiddleFullAttri_CloseChild_Compensate, so any difference
            /// in output comes only from the SingleNode input folder.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_CloseChild_Compensate()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                // Reads inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode, which only
                // this method uses.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Filter and four-field mapping copied unchanged from the
                                    // previous method, keeping the input folder the only variable.
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_CloseChild_Compensate",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "g@b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "g@a", Desire = "a" }, new FieldMapConfig { Source = "g@b", Desire = "b" }, new FieldMapConfig { Source = "g@c", Desire = "c" },new FieldMapConfig { Source = "g@d", Desire = "d" } }
                                } }
                    }, puzzleConfig);
            }
            /// <summary>
            /// Reads the SingleNode_FilterThe1st input folder and keeps the filter unchanged, but
            /// maps one field fewer than the previous method.
            /// </summary>
            public static void TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_CloseChild_Compensate()
            {
                string testDataPath = GetCasePath();
                CreateNewFolder(Path.Combine(testDataPath, "outputFolder"));
                PuzzleConfig puzzleConfig = FactorySamplePuzzleConfig();
                puzzleConfig.IsAsCloseChild = true;
                // This input folder is used only here.
                XmlTetrisProvider.XML2CSV(Path.Combine(testDataPath, "inputFolder_FilterFlatWithOrNot_Middle_FullAttri_SingleNode_FilterThe1st"), null, Path.Combine(testDataPath, "outputFolder")
                    , () => new TableClusterConfig
                    {
                        Tables =
                            new List<TableMapConfig> {
                                new TableMapConfig {
                                    // Only "g@b", "g@c" and "g@d" are mapped, so there is no "a"
                                    // target. The filtered shape "g@b" is itself one of the mapped
                                    // fields, and its value must be non-empty and end in "2", as
                                    // in "x2".
                                    Name = "TestStackJoin_FilterFlatWithOrNot_MiddleFullAttriSingleNode_FilterThe1st_CloseChild_Compensate",
                                    ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter ((string shape) => { return shape == "g@b"; } , (string value) => { return !string.IsNullOrEmpty(value) && value.EndsWith("2"); }),
                                    Fields = new List<FieldMapConfig> { new FieldMapConfig { Source = "g@b", Desire = "b" }, new FieldMapConfig { Source = "g@c", Desire = "c" },new FieldMapConfig { Source = "g@d", Desire = "d" } }
                                } }
                    }, puzzleConfig);
            }
        }
    }
}
