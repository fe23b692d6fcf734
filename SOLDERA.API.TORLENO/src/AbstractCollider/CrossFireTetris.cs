/*
 * Reads a list of source URIs in batches, turns each source's content into rows for the configured
 * tables, and writes those rows as encoded lines to one text writer per output key.
 * Encounter2Lines builds every lookup map from the table-cluster configuration and passes them to
 * Emit2Dataflow. Emit2Dataflow writes the header lines, slices the URIs into batches and calls
 * TetrisController once per batch. TetrisController builds one shape source per URI, runs the
 * source action over all readers in parallel, then closes the cluster with a row handler. That
 * handler drops blank, duplicate or incomplete rows, applies defaults and length limits, and skips
 * a line equal to the last one written to the same writer. The remaining factories build shape and
 * row directors that filter, number, hash, store or look up rows, using status dictionaries shared
 * across calls.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERALog;
using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.AbstractCollider {
    public static class CrossFireTetris {

        /// <summary>
        /// Takes a path separator and returns a source action whose reader is a SourceAccessor over
        /// IAtomFlowReader and PuzzleBoxShapeSource.
        /// </summary>
        public delegate SourceAction<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>> FactorSourceAction(string pathSeparator);
        /// <summary>
        /// Write callback for one table name and one batch of rows; getWriteHandeler receives the
        /// inner writer of this type and returns the one that Emit2Dataflow actually calls.
        /// </summary>
        public delegate void FactorWriteHandeler(string table, PuzzleBoxRow[] rows);
        /// <summary>
        /// Routine run on each opened reader; TetrisController fills the trim, single-element and
        /// sample-tree arguments from PuzzleConfig and passes its own cluster, handler and batch
        /// sizes for the rest.
        /// </summary>
        public delegate void SourceAction<TReader>(
            TReader reader,
            bool isTrimNameAtPostRead,
            bool isTrimValueAtPostRead,
            HashSet<String> shapesWithAttriInUse,
            HashSet<String> shapeRefactorSamples,
            bool isCloseSingleElement,
            ConcurrentDictionary<string, string> sampleTreeMap,
            PuzzleBoxShapeSourceCluster sourceCluster, 
            Action<string, PuzzleBoxRow[]> shapeHandeler, int outGoingRowCountInBatch, ParallelOptions outputParallelOptions);

        /// <summary>
        /// Placeholder token for each environment entry. Only the input file count is known for the
        /// whole run; the local name and both index forms are filled per source file in
        /// TetrisController.
        /// </summary>
        private static readonly IDictionary<EnviVariableEntry, string> EnviVarPlaceholderMap = new Dictionary<EnviVariableEntry, string> {
            { EnviVariableEntry.InputFileCount, "@SrcUriCount" },
            { EnviVariableEntry.InputFileLocal, "@SrcUriLocal" },
            { EnviVariableEntry.InputFileIndex, "@SrcUriIndex" },
            { EnviVariableEntry.InputFileIndex1Based, "@SrcUriIndex1Based" }
        };

        public static void Encounter2Lines<TReader>(
            Func<string[]> folderBaseURIs,
            Func<string, TextWriter> factorWriter, // specify table/res name
            Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader, // source reader

            SourceAction<TReader>
                sourceAction,

            Func<TableClusterConfig> factorTableClusterConfig,
            PuzzleConfig puzzleConfig,
            int outGoingRowCountInBatch,
            int outGoingRowTiggerByShapeSize,
            int outGoingFileCountInBatch,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions,
            Func<string[], string> lineEncounter,
            Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandeler
            ) {
            // The factory is called twice. factorConfigProcess is used unrefined for the config
            // samples, the writers and the refactor samples. instConfigGlobal receives the
            // refinement and addition-shape calls and drives the instance table names, headers and
            // output maps.
            var factorConfigProcess = factorTableClusterConfig();
            var instConfigGlobal = factorTableClusterConfig();
            instConfigGlobal.RefineTableClusterConfigForInstWithTableName();
            instConfigGlobal.EmitAddiShapeChildFromInstTableClusterConfig(puzzleConfig.AdditionShapeChildMap);
            var instTableNames = instConfigGlobal.FactorInstTableNameDistinctSample();


            // The URI list is evaluated once; the same array is later copied for batching and also
            // read for the file count.
            var baseURIs = folderBaseURIs();

            // With three URIs this starts as "@SrcUriCount" -> "3". The per-file entries are added
            // later, for each source separately.
            var runtimeMacroMap = new Dictionary<string, string> {
                { EnviVarPlaceholderMap[EnviVariableEntry.InputFileCount], $"{baseURIs.Length}" }
            };

            // These five maps start empty and are filled by EmitFromConfigSample. Emit2Dataflow
            // reads them by the instance table name held in Item1 of each output table-name pair.
            var fieldDefaultValueMap = new Dictionary<string, IDictionary<int, string>>();
            var fieldIsRequiredMap = new Dictionary<string, IDictionary<int, bool>>();
            var fieldSkipAndRequired = new Dictionary<string, int[]>();
            var fieldDestMaxLengthMap = new Dictionary<string, IDictionary<int, int?>>();
            var configGroupMap = new Dictionary<string, TableMapConfig[]>();
            instTableNames.EmitFromConfigSample(factorConfigProcess, runtimeMacroMap, fieldDefaultValueMap, fieldIsRequiredMap, fieldSkipAndRequired, fieldDestMaxLengthMap, configGroupMap);
            var headersMap = instTableNames.FactorOutputHeadersMap(instConfigGlobal, configGroupMap);
            // Headers are verified against the refined config before the group counters and the
            // union map are built from it.
            instConfigGlobal.VerifyInstTableConfigOfGroup(headersMap);
            var instGroupGenCounterMap = instTableNames.FactorGroupGenCounterMap();
            var instTableNameUnionMap = DataflowGateHelper.EmitFromConfigInstance(fieldDefaultValueMap, fieldIsRequiredMap, fieldSkipAndRequired, fieldDestMaxLengthMap, instConfigGlobal, instGroupGenCounterMap, runtimeMacroMap);


            var tableMasterMap = instConfigGlobal.FactorMasterTableMap();
            var tableTypenessMapGenByInherit = instConfigGlobal.FactorTableTypenessMapGenByInherit(configGroupMap, instTableNameUnionMap);

            var clusterShapeKeyNameMapByTable = tableTypenessMapGenByInherit.FactorClusterShapeKeyNameMapByTable();
            var outputShapesMap = instConfigGlobal.FactorOutputShapesMap(tableTypenessMapGenByInherit);
            var uriIndexMap = baseURIs.FactorUriIndexMap();
            // Writer keys must each have an entry in headersMap, because Emit2Dataflow looks up
            // the header for every writer key.
            var textWriterMap = factorWriter.FactorTextWriterMap(factorConfigProcess, instTableNames, configGroupMap);
            var outputTableNamesMap = instConfigGlobal.FactorOutputTableNamesMap(instTableNameUnionMap, tableMasterMap, tableTypenessMapGenByInherit);

            // Samples come from the addition-shape-child keys joined with the path separator;
            // GetShape treats them as suffixes of the current read path.
            var shapeRefactorSamples = factorConfigProcess.FactorShapeRefactorSamples(puzzleConfig.AdditionShapeChildMap.Keys.ToArray(), puzzleConfig.PathSeparator);

            // The script map is seeded under a fixed key. The same dictionary is then given to
            // every shape source, to the cluster and to the duplicate check, so any state stored
            // in it lasts across all batches.
            var clusterStatus = new Dictionary<string, object> {
                { "@@@ScriptMap", factorConfigProcess.ScriptMap }
            };
            Emit2Dataflow(
                factorReader,
                sourceAction,
                factorTableClusterConfig,
                puzzleConfig,
                instConfigGlobal,
                textWriterMap,
                headersMap,
                baseURIs,
                uriIndexMap,
                clusterStatus,
                outputTableNamesMap,
                tableTypenessMapGenByInherit,
                fieldDefaultValueMap,
                fieldIsRequiredMap,
                fieldSkipAndRequired,
                fieldDestMaxLengthMap,
                outputShapesMap,
                clusterShapeKeyNameMapByTable,
                shapeRefactorSamples,
                outGoingRowCountInBatch,
                outGoingRowTiggerByShapeSize,
                outGoingFileCountInBatch,
                inputParallelOptions,
                outputParallelOptions,
                lineEncounter,
                getWriteHandeler
            );
        }

        public static void Emit2Dataflow<TReader>(
            Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader,
            SourceAction<TReader>
                sourceAction,
            Func<TableClusterConfig> factorTableClusterConfig,
            PuzzleConfig puzzleConfig,
            // maintained
            TableClusterConfig tableClusterConfig,
            IDictionary<string, TextWriter> textWriterMap,
            IDictionary<string, string[]> headersMap,
            string[] baseURIs,
            IDictionary<string, int> uriIndexMap,
            // dynmaic
            IDictionary<string, object> clusterStatus,
            // maintained
            IDictionary<string, Tuple<string, string>[]> outputTableNamesMap,
            IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit,
            IDictionary<string, IDictionary<int, string>> fieldDefaultValueMap,
            IDictionary<string, IDictionary<int, bool>> fieldIsRequiredMap,
            IDictionary<string, int[]> fieldSkipAndRequiredMap,
            IDictionary<string, IDictionary<int, int?>> fieldDestMaxLengthMap,
            IDictionary<string, Dictionary<string, string[]>> outputShapesMap,
            IDictionary<string, IDictionary<string, string>> clusterShapeKeyNameMapByTable,
            HashSet<string> shapeRefactorSamples,
            int outGoingRowCountInBatch,
            int outGoingRowTiggerByShapeSize,
            int outGoingFileCountInBatch,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions,
            Func<string[], string> lineEncounter,
            Func<FactorWriteHandeler, /* intercer */FactorWriteHandeler> getWriteHandeler

            ) {
            // The URIs are copied under a lock, so slicing off batches never changes baseURIs,
            // which is still passed on for the file count.
            string[] uriBatch;
            lock (baseURIs) {
                uriBatch = baseURIs.ToArray();
            }


            // Closes every writer. All with a lambda that always returns true is used only to
            // visit each entry.
            void closeAllFileHandelers() {
                lock (textWriterMap) {
                    textWriterMap.All(item => {
                        var writer = item.Value;
                        writer.Close();
                        return true;
                    });
                }
            }
            // Closing the writers is bound to leaving this using block, so they stay open for the
            // headers and every batch.
            using (new DisposableAction(closeAllFileHandelers)) {
                lock (textWriterMap) {
                    // Each writer gets its header line first, encoded by the same lineEncounter
                    // that later encodes the data lines.
                    textWriterMap.All(
                        item => {
                            var writer = item.Value;
                            var headers = headersMap[item.Key];
                            writer.WriteLine(lineEncounter(headers));
                            return true;
                        });
                }

                Dictionary<string, string> lineCompareMap;
                // Holds the last line written per writer key. Each entry starts as null, so the
                // first data line is never taken for a repeat of it.
                lock (textWriterMap) {
                    lineCompareMap = (from item in textWriterMap select item)
                        .ToDictionary(item => item.Key, name => (string)null);
                }

                var lockObj = new object();
                // EACH ITERATION <= FILE HANDELER * memory(per file)
                while (uriBatch.Length > 0) {
                    string[] uriInBatch;
                    lock (lockObj) {
                        uriInBatch = uriBatch.Take(outGoingFileCountInBatch).ToArray();
                        uriBatch = uriBatch.Skip(outGoingFileCountInBatch).ToArray();
                    }

                    // One call per batch; the lambda below is the handler that receives each
                    // table's batch of rows.
                    TetrisController<TReader>(
                        baseURIs,
                        uriInBatch,
                        uriIndexMap,
                        factorReader,
                        sourceAction,
                        tableClusterConfig,
                        puzzleConfig,
                        clusterStatus,
                        shapeRefactorSamples,
                        (table, rows) => {
                            // Built anew on each handler call. getWriteHandeler may wrap the inner
                            // writer, and only the handler it returns is invoked, at the end of
                            // this lambda.
                            var getWriteHandelerInter = getWriteHandeler(
                                (tableInner, rowsInner) => {
                                    // One cluster table can feed several outputs. Item1 selects
                                    // the field maps and the column shapes, Item2 selects the
                                    // writer and the last-line entry.
                                    foreach (var tablex in outputTableNamesMap[tableInner]) {
                                        IDictionary<int, string> defaultValueMap;
                                        lock (fieldDefaultValueMap) defaultValueMap = fieldDefaultValueMap[tablex.Item1];
                                        IDictionary<int, bool> isRequiredMap;
                                        lock (fieldIsRequiredMap) isRequiredMap = fieldIsRequiredMap[tablex.Item1];
                                        int[] skipAndRequired;
                                        lock (fieldSkipAndRequiredMap) skipAndRequired = fieldSkipAndRequiredMap[tablex.Item1];
                                        IDictionary<int, int?> destMaxLengthMap;
                                        lock (fieldDestMaxLengthMap) destMaxLengthMap = fieldDestMaxLengthMap[tablex.Item1];
                                        string[] shapesGen;
                                        lock (outputShapesMap) shapesGen = outputShapesMap[tableInner][tablex.Item1];
                                        TextWriter writer;
                                        lock (textWriterMap) writer = textWriterMap[tablex.Item2];
                                        // duplicate detection and skipping rows based on values of shape
                                        lock (writer)
                                        lock (rows) {
                                            foreach (var row in rows) {
                                                lock (row) {
                                                    // skipping the row containing values of @ShapeSkipRowWhenBlank blank       
                                                    lock (skipAndRequired) {
                                                        // skipAndRequired holds positions in the enumeration
                                                        // order of ShapeValueMap, not shape names. With
                                                        // positions {0, 2} and an empty third value, the
                                                        // whole row is dropped.
                                                        if (skipAndRequired.Any(shape => string.IsNullOrEmpty(row.ShapeValueMap.ElementAt(shape).Value)))
                                                            continue;
                                                    }

                                                    // duplicate detection is performed for each instance table, therefore, dupkey map should be generated with reference
                                                    lock (clusterShapeKeyNameMapByTable) {
                                                        // Duplicates are checked only for instance tables
                                                        // that have a key-name map; the check receives the
                                                        // shared clusterStatus.
                                                        if (clusterShapeKeyNameMapByTable.ContainsKey(tablex.Item1))
                                                            if (PuzzleBox.IsDuplicateByKey(clusterStatus, clusterShapeKeyNameMapByTable[tablex.Item1], row.ShapeValueMap)) {
                                                                continue;
                                                            }
                                                    }

                                                    lock (shapesGen) {
                                                        var isLineSkipped = false;
                                                        // One value per output column, by column position
                                                        // nameIndex. isLineSkipped is captured, so one blank
                                                        // required column rejects the whole line after
                                                        // ToArray has evaluated every column.
                                                        var line = lineEncounter(shapesGen.Select((shape, nameIndex) => {
                                                            lock (isRequiredMap) lock (defaultValueMap) {
                                                                // An empty column shape means the column has no
                                                                // source: the static default is written, and a
                                                                // required column marks the line as skipped.
                                                                if (string.IsNullOrEmpty(shape)) {
                                                                    if (isRequiredMap[nameIndex]) {
                                                                        isLineSkipped = true; // the required value is blank
                                                                    }
                                                                    return defaultValueMap[nameIndex]; // the static default value
                                                                }

                                                                var value = row.ShapeValueMap[shape];

                                                                // A blank source value falls back to the column
                                                                // default before the required check, so a required
                                                                // column passes when it has a default.
                                                                if (string.IsNullOrEmpty(value)) {
                                                                    value = defaultValueMap[nameIndex];
                                                                }
                                                                if (string.IsNullOrEmpty(value)) {
                                                                    if (isRequiredMap[nameIndex]) {
                                                                        isLineSkipped = true; // the required value is blank
                                                                    }
                                                                } else lock (destMaxLengthMap) {
                                                                        var maxLength = destMaxLengthMap[nameIndex];
                                                                        if (maxLength != null && (int)maxLength < value.Length)
                                                                            value = value.Substring(0, (int)maxLength);
                                                                    }
                                                                return value;
                                                            }
                                                        }).ToArray());

                                                        if (!isLineSkipped) {
                                                            lock (lineCompareMap) {
                                                                // Only adjacent repeats are suppressed, per writer
                                                                // key. Lines "a,b", "a,b", "c,d", "a,b" write "a,b",
                                                                // "c,d", "a,b".
                                                                if (line != lineCompareMap[tablex.Item2]) {
                                                                    writer.WriteLine(line);
                                                                    lineCompareMap[tablex.Item2] = line;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                });
                            getWriteHandelerInter(table, rows);
                        },
                        outGoingRowCountInBatch,
                        outGoingRowTiggerByShapeSize,
                        inputParallelOptions,
                        outputParallelOptions);
                    // After each batch the extrusable objects are dropped and a collection is
                    // forced, so memory held by one batch is released before the next batch is
                    // read.
                    ObjectAccessor.DropExtrusable(null, null);
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Runs one batch. It builds a shape source per URI, pairs each with a reader in the same
        /// order, builds one cluster over them, and delegates the parallel reading and the closing
        /// to the overload on reader factories.
        /// </summary>
        public static void TetrisController<TReader>(
            this string[] baseURIs,
            string[] srcURIs,
            IDictionary<string, int> uriIndexMap,
            Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader,
            SourceAction<TReader>
                sourceAction,
            TableClusterConfig config,
            PuzzleConfig puzzleConfig,
            IDictionary<string, object> clusterStatus,
            HashSet<string> shapeRefactorSamples,
            Action<string, PuzzleBoxRow[]> handeler,
            int outGoingRowCountInBatch,
            int outGoingRowTiggerByShapeSize,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions) {

            // Maps each shape to the tables that use it; its keys become the shape list of every
            // new row.
            var shapeBoxMap = PopBoxShapeMap(config);
            var shapeSources = srcURIs.Select(src => {


                return new Func<PuzzleBoxShapeSource>(() => {
                    // For "dir/b.xml" at index 1 of 3 URIs the values are "3", "b.xml", "1" and
                    // "2". uriIndexMap must hold every URI in the batch.
                    var enviVariableMap = new Dictionary<string, string> {
                        { EnviVarPlaceholderMap[EnviVariableEntry.InputFileCount], baseURIs.Length.ToString() },
                        { EnviVarPlaceholderMap[EnviVariableEntry.InputFileLocal], Path.GetFileName(src)},
                        { EnviVarPlaceholderMap[EnviVariableEntry.InputFileIndex], uriIndexMap[src].ToString()},
                        { EnviVarPlaceholderMap[EnviVariableEntry.InputFileIndex1Based], (uriIndexMap[src] + 1).ToString()},
                    };


                    // Fields with a mutex name, from all tables, keyed by the field object; each
                    // table below keeps only its own fields, keyed by their Source.
                    var unitedClusterShapeMutexNameMap =
                        (from table in config.Tables
                         from field in table.Fields
                         where !string.IsNullOrEmpty(field.ClusterShapeMutexName)
                         select field).ToDictionary(field => field, field => field.ClusterShapeMutexName);
                    // One PuzzleBox per table: all distinct non-empty sources, the visible ones
                    // (fields not marked invisible in rows), the env map, the defaults and the key
                    // names. Two mutex fields with the same Source in one table make ToDictionary
                    // throw.
                    return new PuzzleBoxShapeSource(
                        (from table in config.Tables
                         let clusterShapeMutexNameMap = (from item in unitedClusterShapeMutexNameMap where table.Fields.Contains(item.Key) select item)
                             .ToDictionary(item => item.Key.Source, item => item.Value)
                         select new PuzzleBox(
                                 table.Name,
                                 table.Fields.Select(field => field.Source).Where(source => !string.IsNullOrEmpty(source)).Distinct().ToArray(),
                                 table.Fields.Where(field => !string.IsNullOrEmpty(field.Source) && !field.IsShapeInvisibleInRow).Select(field => field.Source).Distinct().ToArray(),
                                 enviVariableMap,
                                 table.FactorDefaultValueMap(),
                                 PuzzleBox.FactorClusterShapeKeyNameMap(table),
                                 clusterShapeMutexNameMap,
                                 (from mutex in clusterShapeMutexNameMap.Values.Distinct() select mutex).ToDictionary(mutex => mutex, mutex => {
                                     // Counts the tables that have any field with this mutex name;
                                     // a mutex used in two tables gives 2.
                                     return (from t in config.Tables where t.Fields.Any(f => { return f.ClusterShapeMutexName == mutex; }) select t).Count();
                                 }),
                                 table.ShapeDirector,
                                 table.RowDirector
                                 )
                         ).ToArray(),
                        () => new PuzzleBoxRow(shapeBoxMap.Keys.ToArray(), new Dictionary<string, string>())) {
                        DEBUG_SOURCEFILE = src
                    };
                })();
            }).ToArray();
            // Hands out the shape sources in order. ToArray enumerates srcURIs once, in order, so
            // reader i is built with shape source i.
            var popSrcIndex = -1;
            Func<PuzzleBoxShapeSource> popSource = () =>
            {
                return shapeSources[++popSrcIndex];
            };

            var factorSources = srcURIs.Select(
                source => factorReader(source, popSource())
                ).ToArray();

            // One cluster spans all sources of this batch and shares clusterStatus with the rest
            // of the run.
            var sourceCluster = new PuzzleBoxShapeSourceCluster(shapeSources, shapeBoxMap, puzzleConfig, clusterStatus, outGoingRowTiggerByShapeSize);
            var shapesWithAttriInUse = DataflowGateHelper.FactorShapesWithAttriInUse(sourceCluster, config);

            // Parallelism in outer loop, compared to other methods

            inputParallelOptions = inputParallelOptions.RecommendParallelOptions("Puzzle input MDOP:{0}");
            outputParallelOptions = outputParallelOptions.RecommendParallelOptions("Puzzle output MDOP:{0}");

            // Resolves to the overload on reader factories; each reader is wrapped with the full
            // argument list of sourceAction.
            factorSources.TetrisController(
                reader => sourceAction(
                    reader,
                    puzzleConfig.IsTrimNameAtPostRead,
                    puzzleConfig.IsTrimValueAtPostRead,
                    shapesWithAttriInUse,
                    shapeRefactorSamples,
                    puzzleConfig.IsCloseSingleElement,
                    puzzleConfig.XmlSampleTreeMap,
                    sourceCluster,
                    handeler,
                    outGoingRowCountInBatch,
                    outputParallelOptions),
                sourceCluster, handeler, inputParallelOptions, outputParallelOptions);
        }


        /// <summary>
        /// Runs every reader factory and the source action in parallel, then closes the cluster
        /// once all of them have finished.
        /// </summary>
        public static void TetrisController<TReader>(
            this Func<TReader>[] factorSources,
            Action<TReader> sourceAction,
            PuzzleBoxShapeSourceCluster sourceCluster,
            Action<string, PuzzleBoxRow[]> handeler,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions) {
            // The default applies only when no options are passed; it allows one worker per
            // source, and at least 1 when there are none.
            inputParallelOptions = inputParallelOptions ?? new ParallelOptions {
                MaxDegreeOfParallelism = factorSources.Length == 0 ? 1 : factorSources.Length
            };
            Parallel.ForEach(factorSources, inputParallelOptions, factory => {
                // A failing source is logged as a warning and left out, so the remaining sources
                // still run and the cluster is still closed.
                try {
                    sourceAction(factory());
                } catch (Exception ex) {
                    SOLDERALogger.DEFAULT.Warn("source action failed", ex);
                }
            });

            sourceCluster.CloseCluster(handeler, outputParallelOptions);
        }

        /// <summary>
        /// Inverts the config into shape -&gt; table names, listing each table once per shape.
        /// Field "a" in T1 and T2 gives "a": [T1, T2]. Fields with an empty Source are kept here,
        /// unlike in the PuzzleBox arrays, and a null Source makes ContainsKey throw.
        /// </summary>
        public static IDictionary<string, IList<string>> PopBoxShapeMap(TableClusterConfig config) {
            var result = new Dictionary<string, IList<string>>();
            foreach (var table in config.Tables) {
                foreach (var field in table.Fields) {
                    var shape = field.Source;
                    lock (result)
                    if (!result.ContainsKey(shape)) {
                        result.Add(shape, new List<string>());
                    }
                    var tableName = table.Name;
                    var tableNames = result[shape];
                    lock (tableNames)
                    if (!tableNames.Contains(tableName)) {
                        tableNames.Add(tableName);
                    }
                }
            }
            return result;
        }

        #region source action factor

        /// <summary>
        /// Trims only when asked to and when the value is non-null; otherwise the value is returned
        /// unchanged.
        /// </summary>
        public static string GetString(string value, bool isTrim) {
            return isTrim ? value == null ? value : value.Trim() : value;
        }

        /// <summary>
        /// If any refactor sample is a suffix of the current path, every matching sample is
        /// returned untrimmed as the shape list. With sample "/a/b" and path "/x/a/b" the result is
        /// ["/a/b"]; otherwise it is the single name, trimmed if requested.
        /// </summary>
        public static string[] GetShape(string name, bool isTrim, HashSet<string> shapeRefactorSamples, string currentPath) {
            var result = shapeRefactorSamples.Where(s => currentPath.EndsWith(s)).ToArray();
            return result.Length > 0 ? result : new[] { GetString(name, isTrim) };
        }

        /// <summary>
        /// Shapes that the filter does not select are always committed. A selected shape whose
        /// value fails filterValue makes the director return CollapseRows instead of committing.
        /// </summary>
        public static PuzzleBox.ShapeDirector FactorShapeDirectorByShapeFilter(Func<string, bool> filterShape, Func<string, bool> filterValue) {
            return (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) => {
                if (!filterShape(shape)) {
                    return PuzzleBox.ShapeRouting.CommitShape;
                }

                var filterValueTransferringSucceeded = filterValue(value);
                if (!filterValueTransferringSucceeded) {
                    return PuzzleBox.ShapeRouting.CollapseRows;
                }
                return PuzzleBox.ShapeRouting.CommitShape;
            };
        }

        /// <summary>
        /// Turns a name/value pair of shapes into one shape. With name "k", value "v", format
        /// "attr_{0}" and k = "color", a later v = "red" is committed as attr_color = "red". The
        /// name must already be in falloutRow when the value arrives.
        /// </summary>
        public static PuzzleBox.ShapeDirector FactorShapeDirectorByKeyValue(string shapeName, string shapeValue, string shapeFormat) {
            return (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) => {
                if (shape == shapeName) {
                    return PuzzleBox.ShapeRouting.SkipShape;
                }
                if (shape == shapeValue) {
                    commitShape(string.Format(shapeFormat, falloutRow.ShapeValueMap[shapeName]), value);
                    return PuzzleBox.ShapeRouting.SkipShape;
                }
                return PuzzleBox.ShapeRouting.CommitShape;
            };
        }

        /// <summary>
        /// Keeps the row as a one-element array or drops it by returning an empty array.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByShapeFilter(Func<PuzzleBoxRow, bool> filterRow) {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => {
                if (!filterRow(row)) {
                    return new PuzzleBoxRow[0];
                }
                return new[] { row };
            };
        }



        /// <summary>
        /// Numbers distinct key values from 1, in the order they are first seen. Keys "ab", "cd",
        /// "ab" get 1, 2, 1. The key joins the values of the selected shapes without a separator,
        /// so "a" + "bc" and "ab" + "c" share a number.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByCountCombine(Func<string, bool> filterShape, string shapeOutput, string statusKey, Func<IDictionary<string, object>, IDictionary<string, object>, IDictionary<string, object>> statusSelector) {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => {
                var status = statusSelector(clusterStatus, sourceStatus);

                var builder = new StringBuilder();
                row.ShapeValueMap.Where(item => filterShape(item.Key)).All(item => {
                    builder.Append(item.Value);
                    return true;
                });

                var resourceKey = builder.ToString();

                IDictionary<string, int> resourceMap;
                lock (status) {
                    // The number table is created on first use under statusKey inside whichever
                    // status dictionary statusSelector returns, so it is kept for as long as that
                    // dictionary lives.
                    if (!status.ContainsKey(statusKey)) {
                        status.Add(statusKey, new Dictionary<string, int>());
                    }
                    resourceMap = (IDictionary<string, int>)status[statusKey];
                }
                string resourceNumber;
                lock (resourceMap) {
                    if (!resourceMap.ContainsKey(resourceKey)) {
                        resourceMap.Add(resourceKey, resourceMap.Count + 1);
                    }
                    resourceNumber = resourceMap[resourceKey].ToString();
                }


                row.WriteValue(shapeOutput,
                    resourceNumber, true);

                return new[] { row };
            };
        }


        /// <summary>
        /// Builds the key the same way as the counting director, but writes the result of
        /// To32CharStringByMD5 on it, so no status entry is kept between rows.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByCombineEncode(Func<string, bool> filterShape, string shapeOutput, string statusKey, Func<IDictionary<string, object>, IDictionary<string, object>, IDictionary<string, object>> statusSelector) {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => {
                var status = statusSelector(clusterStatus, sourceStatus);

                var builder = new StringBuilder();
                row.ShapeValueMap.Where(item => filterShape(item.Key)).All(item => {
                    builder.Append(item.Value);
                    return true;
                });

                var resourceMd5 = builder.ToString().To32CharStringByMD5();

                row.WriteValue(shapeOutput, resourceMd5, true);

                return new[] { row };
            };


        }

        /// <summary>
        /// Stores the row under the value of each in-range key shape that is non-empty; a later row
        /// with the same value replaces the earlier one. The row itself passes through.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorStoreRowWithKey(string storeName,
            string[] keyNames) {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => {
                IDictionary<string, PuzzleBoxRow> localMap;
                lock (sourceStatus) {
                    if (!sourceStatus.ContainsKey(storeName))
                        sourceStatus.Add(storeName, new Dictionary<string, PuzzleBoxRow>());
                    localMap = (IDictionary<string, PuzzleBoxRow>)sourceStatus[storeName];
                }
                lock (localMap) {
                    foreach (var keyName in keyNames) {
                        if (row.IsShapeInRange(keyName)) {
                            var keyValue = row.ShapeValueMap[keyName];
                            if (string.IsNullOrEmpty(keyValue))
                                continue;
                            localMap[keyValue] = row;
                        }
                    }
                }
                return new[] { row };
            };
        }

        /// <summary>
        /// Replaces the current row with the stored row for the first key shape whose value was
        /// stored, and drops the row if none matches. It finds the store only under the same
        /// storeName in the same sourceStatus.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorRetrieveRowWithKey(string storeName,
            string[] keyNames) {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => {
                IDictionary<string, PuzzleBoxRow> localMap;
                lock (sourceStatus) {
                    if (!sourceStatus.ContainsKey(storeName))
                        sourceStatus.Add(storeName, new Dictionary<string, PuzzleBoxRow>());
                    localMap = (IDictionary<string, PuzzleBoxRow>)sourceStatus[storeName];
                }
                lock (localMap) {
                    foreach (var keyName in keyNames) {
                        if (row.IsShapeInRange(keyName)) {
                            var keyValue = row.ShapeValueMap[keyName];
                            if (!string.IsNullOrEmpty(keyValue) && localMap.ContainsKey(keyValue)) {
                                return new[] { localMap[keyValue] };
                            }
                        }
                    }
                }
                return new PuzzleBoxRow[0];
            };
        }

        /// <summary>
        /// Each entry selects one placeholder token in EnviVarPlaceholderMap.
        /// </summary>
        public enum EnviVariableEntry {
            InputFileCount,
            InputFileLocal,
            InputFileIndex,
            InputFileIndex1Based
        }

        #endregion
    }
}
