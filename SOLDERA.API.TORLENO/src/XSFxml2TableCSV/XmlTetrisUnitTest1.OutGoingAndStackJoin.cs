/*
 * Builds fixtures for the nested XmlTetrisUnitTest1 class and drives two parts of the library:
 * in-memory PuzzleBoxShapeSourceCluster.OutGoing runs and folder-based XmlTetris.XML2CSV
 * conversions. The OutGoing tests each make two PuzzleBox objects and load 1000 rows into each
 * box's Completes list. They group the boxes under one or two PuzzleBoxShapeSource instances, then
 * call OutGoing with a callback that tallies the rows it is handed. The XML2CSV tests resolve the
 * case path, prepare the output folder, then convert an input folder with a one-table
 * configuration named after the test. Every test is a public static void method and reports
 * nothing back beyond any exception a call raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static partial class XmlTetris
    {


        public static partial class XmlTetrisUnitTest1
        {
            /// <summary>
            /// One shape source holds both boxes, and each box lists both source names, so every
            /// box is reachable from s01 and from s02. The final OutGoing argument is 100, and 1000
            /// rows per box is an exact multiple of it (10 × 100); the _99 variant below covers the
            /// uneven case.
            /// </summary>
            public static void Test_OutGoing_TwoTableOneSource_1000_1000_100()
            {
                // Maps each source name to the box names it feeds; here both sources point to both
                // boxes, which matches the source arrays given to the boxes below.
                var config2 = new Dictionary<string, IList<string>>
                {
                    {"s01", new List<string> {"box01", "box02"}},
                    {"s02", new List<string> {"box01", "box02"}}
                };

                // Each array is passed twice to its PuzzleBox and is also reused as the source
                // list of every row added to that box, so the box and its 1000 rows all refer to
                // one array instance.
                var boxSources01 = new string[] { "s01", "s02" };
                var boxSources02 = new string[] { "s01", "s02" };

                // The four string dictionaries and the int dictionary are all empty, so no mapping
                // or numeric setting is supplied for this box.
                var box01 = new PuzzleBox("box01", boxSources01, boxSources01,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var box02 = new PuzzleBox("box02", boxSources02, boxSources02,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                // The delegate is a row factory that returns a new PuzzleBoxRow with an empty
                // source array and an empty value dictionary each time it is invoked.
                var source01 = new[]
                {
                    new PuzzleBoxShapeSource(new[] {box01, box02}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                };

                // The cluster combines the shape sources, the source-to-box map and the sample
                // puzzle configuration; the boxes are filled only after it is built, and OutGoing
                // runs once both boxes hold their rows.
                var config = new PuzzleBoxShapeSourceCluster(source01, config2, FactorySamplePuzzleConfig());

                // Loads 1000 rows into each box, 2000 rows across the two boxes; each row carries
                // its box's source array and an empty value dictionary.
                for (int index = 0; index < 1000; index++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(boxSources01, new Dictionary<string, string>()));
                    box02.Completes.Add(new PuzzleBoxRow(boxSources02, new Dictionary<string, string>()));
                }

                int sum = 0;
                // Interlocked.Add adds each batch's row count atomically, so the tally stays
                // consistent if OutGoing invokes the callback concurrently; rows.Count() is the
                // LINQ extension and enumerates whatever sequence is passed in.
                config.OutGoing((table, rows) => sum = Interlocked.Add(ref sum, rows.Count()), 100);
            }

            /// <summary>
            /// Same setup as the previous test; only the final OutGoing argument changes to 99, and
            /// 1000 rows are not a multiple of it (10 × 99 = 990, leaving 10).
            /// </summary>
            public static void Test_OutGoing_TwoTableOneSource_1000_1000_99()
            {
                var config2 = new Dictionary<string, IList<string>>
                {
                    {"s01", new List<string> {"box01", "box02"}},
                    {"s02", new List<string> {"box01", "box02"}}
                };

                var boxSources01 = new string[] { "s01", "s02" };
                var boxSources02 = new string[] { "s01", "s02" };

                var box01 = new PuzzleBox("box01", boxSources01, boxSources01,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var box02 = new PuzzleBox("box02", boxSources02, boxSources02,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var source01 = new[]
                {
                    new PuzzleBoxShapeSource(new[] {box01, box02}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                };

                var config = new PuzzleBoxShapeSourceCluster(source01, config2, FactorySamplePuzzleConfig());

                for (int index = 0; index < 1000; index++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(boxSources01, new Dictionary<string, string>()));
                    box02.Completes.Add(new PuzzleBoxRow(boxSources02, new Dictionary<string, string>()));
                }

                int sum = 0;
                // The callback and tally are the same as in the 100 case, so any difference
                // between the two runs comes from this argument alone.
                config.OutGoing((table, rows) => sum = Interlocked.Add(ref sum, rows.Count()), 99);
            }
            /// <summary>
            /// Each box now has its own source and its own PuzzleBoxShapeSource, so s01 feeds only
            /// box01 and s02 feeds only box02, instead of both boxes sharing one source.
            /// </summary>
            public static void Test_OutGoing_TwoTableTwoSource_1000_1000_100()
            {
                // Each source maps to exactly one box, mirroring the one-element source arrays
                // given to the boxes below.
                var config2 = new Dictionary<string, IList<string>>
                {
                    {"s01", new List<string> {"box01"}},
                    {"s02", new List<string> {"box02"}}
                };

                var boxSources01 = new string[] { "s01" };
                var boxSources02 = new string[] { "s02" };

                var box01 = new PuzzleBox("box01", boxSources01, boxSources01,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var box02 = new PuzzleBox("box02", boxSources02, boxSources02,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                // Two shape sources, one per box, each with its own empty-row factory; their order
                // is box01 first, then box02.
                var source01 = new[]
                {
                    new PuzzleBoxShapeSource(new[] {box01}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                    new PuzzleBoxShapeSource(new[] {box02}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                };

                var config = new PuzzleBoxShapeSourceCluster(source01, config2, FactorySamplePuzzleConfig());

                for (int index = 0; index < 1000; index++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(boxSources01, new Dictionary<string, string>()));
                    box02.Completes.Add(new PuzzleBoxRow(boxSources02, new Dictionary<string, string>()));
                }

                int sum = 0;
                config.OutGoing((table, rows) => sum = Interlocked.Add(ref sum, rows.Count()), 100);
            }
            /// <summary>
            /// Two-source layout with the final argument 99, the uneven counterpart of the previous
            /// test.
            /// </summary>
            public static void Test_OutGoing_TwoTableTwoSource_1000_1000_99()
            {
                var config2 = new Dictionary<string, IList<string>>
                {
                    {"s01", new List<string> {"box01"}},
                    {"s02", new List<string> {"box02"}}
                };

                var boxSources01 = new string[] { "s01" };
                var boxSources02 = new string[] { "s02" };

                var box01 = new PuzzleBox("box01", boxSources01, boxSources01,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var box02 = new PuzzleBox("box02", boxSources02, boxSources02,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>(),
                    new Dictionary<string, int>());

                var source01 = new[]
                {
                    new PuzzleBoxShapeSource(new[] {box01}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                    new PuzzleBoxShapeSource(new[] {box02}, () => new PuzzleBoxRow(new string[0], new Dictionary<string, string>())),
                };

                var config = new PuzzleBoxShapeSourceCluster(source01, config2, FactorySamplePuzzleConfig());

                for (int index = 0; index < 1000; index++)
                {
                    box01.Completes.Add(new PuzzleBoxRow(boxSources01, new Dictionary<string, string>()));
                    box02.Completes.Add(new PuzzleBoxRow(boxSources02, new Dictionary<string, string>()));
                }

                int sum = 0;
                config.OutGoing((table, rows) => sum = Interlocked.Add(ref sum, rows.Count()), 99);
            }

            /// <summary>
            /// Converts the files in inputFolder into one table that renames three source fields by
            /// dropping their hw prefix; for example, Source hwOSLocaleData maps to the Desire name
            /// OSLocaleData.
            /// </summary>
            public static void Test_OSEnvironmentValue_ForwardsCompensate()
            {
                var casePath = GetCasePath();

                // CreateNewFolder runs on the output path before XML2CSV receives that same path,
                // so the folder is prepared before the conversion starts.
                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                // The full namespace is required because, inside this nested class, the simple
                // name XmlTetris binds to the enclosing XmlTetris class rather than the one in
                // TetrisProviders. The arguments are the input folder, null, the output folder, a
                // factory that returns the table configuration, and the sample puzzle
                // configuration.
                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							// The table name repeats the test method's name, so each test's table
							// is labelled by the test that produced it.
							Name = "Test_OSEnvironmentValue_ForwardsCompensate",
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "hwOSLocaleData", Desire = "OSLocaleData" },
								new FieldMapConfig { Source = "hwOSEnvironmentValue", Desire = "OSEnvironmentValue"},
								new FieldMapConfig { Source = "hwOSInstalledAppVersion", Desire = "OSInstalledAppVersion"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Runs the stack-join case on inputFolder_Compensate_Forward and maps fields a, b and
            /// c to Desire names equal to their Source names.
            /// </summary>
            public static void TestStackJoin_Compensate_Forward()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                // The call has the same shape as in the previous test; only the input folder and
                // the table name differ, and the Backward, Twoward and Cross tests below change
                // just those two values again.
                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Forward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Compensate_Forward",
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Backward counterpart: it uses the identical field map and takes its input from
            /// inputFolder_Compensate_Backward.
            /// </summary>
            public static void TestStackJoin_Compensate_Backward()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Backward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Compensate_Backward",
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Reads inputFolder_Compensate_Twoward with the same a, b, c identity mapping.
            /// </summary>
            public static void TestStackJoin_Compensate_Twoward()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Twoward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Compensate_Twoward",
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Reads inputFolder_Compensate_Cross with the same a, b, c identity mapping.
            /// </summary>
            public static void TestStackJoin_Compensate_Cross()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Cross"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Compensate_Cross",
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            #region TestStackJoin_Filter_Compensate_Forward

            /// <summary>
            /// Reuses the Forward input folder but adds a ShapeDirector built from two predicates:
            /// the shape must equal "c" by ordinal string equality, and the value must end with
            /// "1".
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Forward_Ahead()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Forward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							// The director comes from
							// CrossFireTetris.FactorShapeDirectorByShapeFilter; under these
							// predicates a value such as "x1" on shape c passes the value test,
							// while "x2" does not.
							Name = "TestStackJoin_Filter_Compensate_Forward_Ahead",
                            ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == "c", value => value.EndsWith("1")),
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Behind variant of the forward filter test: it keeps the same input and fields, but
            /// its value predicate accepts values ending in "2", so "x2" passes and "x1" does not.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Forward_Behind()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Forward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							// Only the EndsWith suffix differs from the Ahead test;
							// EndsWith(string) called without a comparison argument follows the
							// current culture's rules.
							Name = "TestStackJoin_Filter_Compensate_Forward_Behind",
							ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == "c", value => value.EndsWith("2")),
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }
            #endregion

            #region TestStackJoin_Compensate_Backward
            /// <summary>
            /// Applies the Ahead filter (shape "c", value ending in "1") to
            /// inputFolder_Compensate_Backward instead of the forward input.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Backward_Ahead()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Backward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Filter_Compensate_Backward_Ahead",
							ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == "c", value => value.EndsWith("1")),
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }

            /// <summary>
            /// Applies the Behind filter (shape "c", value ending in "2") to the backward input,
            /// which completes the two-by-two set of input direction and value suffix.
            /// </summary>
            public static void TestStackJoin_Filter_Compensate_Backward_Behind()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, "outputFolder"));

                AbstractCollider.TetrisProviders.XmlTetris.XML2CSV(Path.Combine(casePath, "inputFolder_Compensate_Backward"), null, Path.Combine(casePath, "outputFolder"), () => new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>
					{
						new TableMapConfig
						{
							Name = "TestStackJoin_Filter_Compensate_Backward_Behind",
							ShapeDirector = CrossFireTetris.FactorShapeDirectorByShapeFilter(shape => shape == "c", value => value.EndsWith("2")),
							Fields = new List<FieldMapConfig>
							{
								new FieldMapConfig { Source = "a", Desire = "a" },
								new FieldMapConfig { Source = "b", Desire = "b"},
								new FieldMapConfig { Source = "c", Desire = "c"},
							},
						}
					}
                }, FactorySamplePuzzleConfig());
            }
            #endregion

        }


    }
}
