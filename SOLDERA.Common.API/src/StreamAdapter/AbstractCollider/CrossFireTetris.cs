/*
 * Turns a list of input URIs into delimited text outputs. Encounter2Lines derives every per-table
 * lookup from the table-cluster configuration and hands them to Emit2Dataflow, which writes one
 * header line per writer and then works through the URIs in batches. Each batch goes to the
 * string-array TetrisController, which builds one PuzzleBoxShapeSource and one lazy reader per
 * URI, runs the readers in parallel through the supplied SourceAction, and then closes the
 * PuzzleBoxShapeSourceCluster. Rows handed to the single shared handler are filtered, filled with
 * defaults, truncated and stripped of adjacent duplicates before they reach the shared writers,
 * which are locked on every write and closed when Emit2Dataflow ends. The remaining factories
 * build ShapeDirector and RowDirector callbacks that filter shapes, number or hash key
 * combinations, and store or retrieve rows by key in status dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using PuzzleBoxRowStore = System.Collections.Generic.IDictionary<string, SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBoxRow>;
using SOLDERALog;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider
{
    /// <summary>
    /// Holds no mutable state of its own; the static members share data only through their
    /// arguments and the dictionaries they build.
    /// </summary>
    public static class CrossFireTetris
    {
        #region Constant

        /// <summary>
        /// Placeholder names under which per-source values go into each source's environment map;
        /// Encounter2Lines seeds only the InputFileCount entry into its cluster status.
        /// </summary>
        private static readonly IDictionary<EnviVariableEntry, string> EnviVarPlaceholderMap =
            new Dictionary<EnviVariableEntry, string>
            {
                {EnviVariableEntry.InputFileCount, "@SrcUriCount"},
                {EnviVariableEntry.InputFileLocal, "@SrcUriLocal"},
                {EnviVariableEntry.InputFileIndex, "@SrcUriIndex"},
                {EnviVariableEntry.InputFileIndex1Based, "@SrcUriIndex1Based"}
            };

        /// <summary>
        /// Keys of EnviVarPlaceholderMap; every member has an entry there, so indexing the map with
        /// any of them succeeds.
        /// </summary>
        public enum EnviVariableEntry
        {
            InputFileCount,
            InputFileLocal,
            /// <summary>
            /// Zero-based position taken from uriIndexMap; the 1-based member below is that
            /// position plus one, so a file at index 0 gets "1".
            /// </summary>
            InputFileIndex,
            InputFileIndex1Based
        }

        #endregion
        #region Delegate

        /// <summary>
        /// Produces the SourceAction for a given path separator, working on readers that pair an
        /// IAtomFlowReader with its PuzzleBoxShapeSource.
        /// </summary>
        public delegate SourceAction<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>> FactorSourceAction(
            string pathSeparator);
        /// <summary>
        /// Drains one reader into the source cluster; TetrisController fills every parameter from
        /// PuzzleConfig and its own arguments, passing outGoingRowCountInBatch and
        /// outputParallelOptions through unchanged and shapeHandler as the row handler.
        /// </summary>
        public delegate void SourceAction<in TReader>(TReader reader, bool isTrimNameAtPostRead,
            bool isTrimValueAtPostRead, HashSet<string> shapesWithAttriInUse, HashSet<string> shapeRefactorSamples,
            bool isCloseSingleElement, ConcurrentDictionary<string, string> sampleTreeMap,
            PuzzleBoxShapeSourceCluster sourceCluster, Action<string, PuzzleBoxRow[]> shapeHandler,
            int outGoingRowCountInBatch, ParallelOptions outputParallelOptions);
        /// <summary>
        /// Writes the rows of one input table; Emit2Dataflow builds the writing implementation and
        /// calls whatever delegate getWriteHandler returns for it.
        /// </summary>
        public delegate void FactorWriteHandeler(string table, PuzzleBoxRow[] rows);

        #endregion

        #region Function

        /// <summary>
        /// Derives the lookups Emit2Dataflow needs in dependency order: instance table names first,
        /// then the field maps, headers, output name samples, typeness, key and shape maps,
        /// writers, output names and refactor samples, each step using results of the earlier ones.
        /// </summary>
        public static void Encounter2Lines<TReader>(Func<string[]> folderBaseURIs,
            Func<string, TextWriter> factorWriter,
            Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader,
            SourceAction<TReader> sourceAction,
            Func<TableClusterConfig> factorTableClusterConfig,
            PuzzleConfig puzzleConfig,
            int outGoingRowCountInBatch,
            int outGoingRowTiggerByShapeSize,
            int outGoingFileCountInBatch,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions,
            Func<string[], string> lineEncounter,
            Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandler)
        {
            #region Emit compulsory arguments

            //emit table
            var tableClusterConfig = factorTableClusterConfig();
            // A second call to the factory gives the config that the next call refines in place
            // (it returns nothing); the unrefined config is still used for writers, samples,
            // refactor samples and the script map.
            var tableClusterConfigForInstTableName = factorTableClusterConfig();
            DataflowGateHelper.RefineTableClusterConfigForInstWithTableName(tableClusterConfigForInstTableName);
            // Additional shape children from PuzzleConfig are emitted into the refined config
            // after refinement, so the instance table names below already see them.
            DataflowGateHelper.EmitAddiShapeChildFromInstTableClusterConfig(puzzleConfig.AdditionShapeChildMap,
                tableClusterConfigForInstTableName);
            //by inst
            var instTableNames =
                DataflowGateHelper.FactorInstTableNameDistinctSample(tableClusterConfigForInstTableName);

            //emit base uri
            var baseURIs = folderBaseURIs();

            //emit status
            var clusterStatus = new Dictionary<string, string>
            {
                {
                    EnviVarPlaceholderMap[EnviVariableEntry.InputFileCount],
                    baseURIs.Length.ToString()
                }
            };
            // These five maps start empty and are filled by EmitFromConfigSample, keyed by
            // instance table name; the inner field maps are keyed by column position, which
            // Emit2Dataflow later uses as nameIndex.
            var defaultInstanceValueMap = new Dictionary<string, IDictionary<int, string>>(); //by inst
            var isInstanceRequiredMap = new Dictionary<string, IDictionary<int, bool>>(); //by inst
            var instanceSkipAndRequiredMap = new Dictionary<string, int[]>(); //by inst
            var instanceDestMaxLengthMap = new Dictionary<string, IDictionary<int, int?>>(); //by inst
            var instanceTableizedMapGenByInherit = new Dictionary<string, TableMapConfig[]>(); //by inst
            {
                DataflowGateHelper.EmitFromConfigSample(instTableNames, tableClusterConfig, clusterStatus,
                    defaultInstanceValueMap, isInstanceRequiredMap, instanceSkipAndRequiredMap,
                    instanceDestMaxLengthMap,
                    instanceTableizedMapGenByInherit);
            }
            // Headers are built only after the inherited tableized maps exist, and the group check
            // that follows runs against these headers.
            var outputHeadersMap = DataflowGateHelper.FactorOutputHeadersMap(instTableNames,
                tableClusterConfigForInstTableName, instanceTableizedMapGenByInherit);
            // Verification must come after header building because it takes the headers map as
            // input.
            DataflowGateHelper.VerifyInstTableConfigOfGroup(tableClusterConfigForInstTableName, outputHeadersMap);
            // One counter per instance table name, handed to EmitFromConfigInstance together with
            // the filled field maps and the string cluster status.
            var outputTableNameSampleCounter =
                DataflowGateHelper.FactorGroupGenCounterMap(instTableNames);
            var outputTableNameSampleMap = DataflowGateHelper.EmitFromConfigInstance(defaultInstanceValueMap,
                isInstanceRequiredMap,
                instanceSkipAndRequiredMap,
                instanceDestMaxLengthMap,
                tableClusterConfigForInstTableName, outputTableNameSampleCounter, clusterStatus);

            var masterTableMap = DataflowGateHelper.FactorMasterTableMap(tableClusterConfigForInstTableName);
            // Typeness maps need both the inherited tableized maps and the output name samples, so
            // they come after EmitFromConfigInstance; the key-name and output-shape maps below are
            // derived from them.
            var tableTypenessMapGenByInherit = DataflowGateHelper.FactorTableTypenessMapGenByInherit(
                tableClusterConfigForInstTableName, instanceTableizedMapGenByInherit, outputTableNameSampleMap);

            var clusterShapeKeyNameMapGenByTable =
                DataflowGateHelper.FactorClusterShapeKeyNameMapByTable(tableTypenessMapGenByInherit);
            var outputShapesMapGenByOutput = DataflowGateHelper.FactorOutputShapesMap(tableClusterConfigForInstTableName,
                tableTypenessMapGenByInherit);

            //emit uri & index
            var uriIndexMap = DataflowGateHelper.FactorUriIndexMap(baseURIs);

            //emit writer
            var textWriterMap = DataflowGateHelper.FactorTextWriterMap(factorWriter,
                tableClusterConfig, instTableNames, instanceTableizedMapGenByInherit);

            //emit output table names
            var outputTableNamesMapGenByInput = DataflowGateHelper.FactorOutputTableNamesMap(
                tableClusterConfigForInstTableName, outputTableNameSampleMap,
                masterTableMap,
                tableTypenessMapGenByInherit);

            //emit other arguments
            var shapeRefactorSamples = DataflowGateHelper.FactorShapeRefactorSamples(tableClusterConfig,
                puzzleConfig.AdditionShapeChildMap.Keys.ToArray(), puzzleConfig.PathSeparator);

            #endregion

            // This dictionary, not the string cluster status above, becomes the clusterStatus of
            // Emit2Dataflow; it starts with the config's script map under "@@@ScriptMap" and is
            // handed to IsDuplicateByKey and to the source cluster of every batch.
            var localArgsByGroup = new Dictionary<string, object> {{"@@@ScriptMap", tableClusterConfig.ScriptMap}};

            // The refined config, not the raw one, is the config the dataflow reads its tables and
            // fields from.
            Emit2Dataflow(factorReader,
                sourceAction,
                factorTableClusterConfig,
                puzzleConfig,
                tableClusterConfigForInstTableName,
                textWriterMap,
                outputHeadersMap,
                baseURIs,
                uriIndexMap,
                localArgsByGroup,
                outputTableNamesMapGenByInput, tableTypenessMapGenByInherit,
                defaultInstanceValueMap,
                isInstanceRequiredMap,
                instanceSkipAndRequiredMap,
                instanceDestMaxLengthMap,
                outputShapesMapGenByOutput,
                clusterShapeKeyNameMapGenByTable,
                shapeRefactorSamples,
                outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch,
                inputParallelOptions,
                outputParallelOptions,
                lineEncounter,
                getWriteHandler
            );
        }

        /// <summary>
        /// Writes headers, then reads the URIs batch by batch, sending every row through one
        /// handler that writes to textWriterMap; writers stay open across batches and the close-all
        /// action is tied to the using block around all of the work.
        /// </summary>
        public static void Emit2Dataflow<TReader>(Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader,
            SourceAction<TReader> sourceAction,
            Func<TableClusterConfig> factorTableClusterConfig,
            PuzzleConfig puzzleConfig,
            TableClusterConfig tableClusterConfig,
            IDictionary<string, TextWriter> textWriterMap,
            IDictionary<string, string[]> headersMap,
            string[] baseURIs,
            IDictionary<string, int> uriIndexMap,
            IDictionary<string, object> clusterStatus,
            IDictionary<string, Tuple<string, string>[]> outputTableNamesMap,
            IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit,
            IDictionary<string, IDictionary<int, string>> fieldDefaultValueMap,
            IDictionary<string, IDictionary<int, bool>> fieldIsRequiredMap,
            IDictionary<string, int[]> fieldSkipAndRequiredMap,
            IDictionary<string, IDictionary<int, int?>> fieldDestMaxLengthMap,
            IDictionary<string, Dictionary<string, string[]>> outputShapesMap,
            IDictionary<string, IDictionary<string, string>> clusterShapeKeyNameMapByTable,
            HashSet<string> shapeRefactorSamples,
            int outGoingRowCountInBatch, int outGoingRowTiggerByShapeSize, int outGoingFileCountInBatch,
            ParallelOptions inputParallelOptions,
            ParallelOptions outputParallelOptions,
            Func<string[], string> lineEncounter,
            Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandler)
        {
            #region Emit arguments

            string[] pendingBaseURIs;
            lock (baseURIs)
            {
                // Batches are cut from this copy, so baseURIs itself stays whole; it is still
                // passed to TetrisController, where its length gives the total file count.
                pendingBaseURIs = baseURIs.ToArray();
            }
            using (new DisposableAction(
                //on-close -> close all textwriters
                () =>
                {
                    lock (textWriterMap)
                    {
                        // All with a lambda that always returns true serves as a loop visiting
                        // every entry.
                        textWriterMap.All(item =>
                        {
                            var appendWriter = item.Value;
                            appendWriter.Close();

                            return true;
                        });
                    }
                }))
            {
                lock (textWriterMap)
                {
                    // Each writer gets its header line before any data; every writer key needs an
                    // entry in headersMap.
                    textWriterMap.All(item =>
                    {
                        var tableName = item.Key;
                        var appendWriter = item.Value;
                        //write headers
                        var headers = headersMap[tableName];
                        appendWriter.WriteLine(lineEncounter(headers));

                        return true;
                    }); //emit line compare for distinct start
                }
                IDictionary<string, string> lineCompareMap;
                lock (textWriterMap)
                {
                    // Each output starts with null as its last written line, so any non-null first
                    // data line differs from it and is written, even if it equals the header text.
                    lineCompareMap = textWriterMap.ToDictionary(name => name.Key, name => (string) null);
                } //emit line compare for distinct end, write when adjun lines

                // Built lazily inside the loop and then reused for every later batch.
                Action<string, PuzzleBoxRow[]> handler = null;

                var objLock = new object();
                // Each pass removes up to outGoingFileCountInBatch URIs; the count must be
                // positive for the loop to end, because Take and Skip with zero or less leave the
                // pending array as it was. With 5 URIs and a batch of 2, passes take 2, 2 and 1.
                while (pendingBaseURIs.Length > 0)
                {
                    string[] uris;
                    lock (objLock)
                    {
                        uris = pendingBaseURIs.Take(outGoingFileCountInBatch).ToArray();
                        pendingBaseURIs = pendingBaseURIs.Skip(outGoingFileCountInBatch).ToArray();
                    }
                    #endregion

                    if (handler == null)
                    {
                        handler = (table, rows) =>
                        {
                            // sync writes the rows of one input table to every output listed for
                            // it in outputTableNamesMap; getWriteHandler receives sync and the
                            // delegate it returns is what is called with the rows.
                            FactorWriteHandeler sync = (tableInner, rowsInner) =>
                            {
                                // Item1 names the instance table whose field maps and shapes
                                // apply; Item2 names the writer and its last-line slot, so outputs
                                // sharing a writer also share that slot.
                                foreach (
                                    var outputArguments in
                                        outputTableNamesMap[tableInner])
                                //distinct outputs whose name has same substance
                                {
                                    #region Emit outArgs

                                    TextWriter appendWriter;
                                    lock (textWriterMap)
                                    {
                                        appendWriter = textWriterMap[outputArguments.Item2];
                                    }
                                    IDictionary<int, string> defaultValueMap;
                                    IDictionary<int, bool> isRequiredMap;
                                    lock (fieldDefaultValueMap)
                                    {
                                        defaultValueMap = fieldDefaultValueMap[outputArguments.Item1];
                                    }
                                    lock (fieldIsRequiredMap)
                                    {
                                        isRequiredMap = fieldIsRequiredMap[outputArguments.Item1];
                                    }
                                    int[] skipAndRequiredMap;
                                    lock (fieldSkipAndRequiredMap)
                                    {
                                        skipAndRequiredMap = fieldSkipAndRequiredMap[outputArguments.Item1];
                                    }
                                    IDictionary<int, int?> destMaxLengthMap;
                                    lock (fieldDestMaxLengthMap)
                                    {
                                        destMaxLengthMap = fieldDestMaxLengthMap[outputArguments.Item1];
                                    }
                                    string[] shapes;
                                    lock (outputShapesMap)
                                    {
                                        shapes = outputShapesMap[tableInner][outputArguments.Item1];
                                    }
                                    #endregion

                                    // Holding the writer's lock for the whole row batch keeps
                                    // lines from two concurrent handler calls from interleaving
                                    // within one output.
                                    lock (appendWriter)
                                    {
                                        lock (rows)
                                        {
                                            foreach (var row in rows)
                                            {
                                                #region Conditional write

                                                lock (row)
                                                {
                                                    lock (skipAndRequiredMap)
                                                    {
                                                        // Entries of skipAndRequiredMap are positions in the
                                                        // row's ShapeValueMap enumeration, not names:
                                                        // ElementAt picks the value at that position, and an
                                                        // empty one drops the row. With {0, 2}, a row whose
                                                        // first or third value is empty is skipped.
                                                        if (skipAndRequiredMap.Any(shape => row.ShapeValueMap.ElementAt(shape).Value.IsNullOrEmpty()))
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    lock (clusterShapeKeyNameMapByTable)
                                                    {
                                                        // Rows of an instance table that has cluster key
                                                        // names are checked against clusterStatus, and a row
                                                        // that IsDuplicateByKey reports as duplicate is not
                                                        // written to this output.
                                                        if (clusterShapeKeyNameMapByTable.ContainsKey(
                                                            outputArguments
                                                                .Item1) &&
                                                            PuzzleBox.IsDuplicateByKey(
                                                                clusterStatus,
                                                                clusterShapeKeyNameMapByTable[
                                                                    outputArguments
                                                                        .Item1], row.ShapeValueMap))
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    lock (shapes)
                                                    {
                                                        var isLineSkipped = false;
                                                        // The ToArray call evaluates every column before
                                                        // lineEncounter joins them, so isLineSkipped is
                                                        // final when it is tested below; each column is
                                                        // looked up by its position nameIndex in the
                                                        // default, required and max-length maps.
                                                        var line = lineEncounter(
                                                            shapes.Select((shape, nameIndex) =>
                                                            {
                                                                lock (isRequiredMap)
                                                                {
                                                                    lock (defaultValueMap)
                                                                    {
                                                                        //no shape
                                                                        if (shape.IsNullOrEmpty())
                                                                        {
                                                                            // A field with no source shape writes its default
                                                                            // value; if it is required and has no default, the
                                                                            // whole line is skipped.
                                                                            if (isRequiredMap[nameIndex] && defaultValueMap[nameIndex].IsNullOrEmpty())
                                                                            {
                                                                                isLineSkipped = true;
                                                                            }

                                                                            // A default returned here is not cut to the max
                                                                            // length, unlike a default reached through the
                                                                            // named-shape branch below.
                                                                            return defaultValueMap[nameIndex];
                                                                        }

                                                                        // A named shape is read from the row by name, and an
                                                                        // empty value falls back to the column default; when
                                                                        // both are empty, a required column drops the line
                                                                        // while an optional one writes the empty value.
                                                                        var value = row.ShapeValueMap[shape];
                                                                        //shape has value or default
                                                                        if (value.IsNullOrEmpty())
                                                                        {
                                                                            value = defaultValueMap[nameIndex];
                                                                        }
                                                                        //shape has no value and default
                                                                        if (value.IsNullOrEmpty())
                                                                        {
                                                                            if (isRequiredMap[nameIndex])
                                                                            {
                                                                                isLineSkipped = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            lock (destMaxLengthMap)
                                                                            {
                                                                                var maxLength = destMaxLengthMap[nameIndex];
                                                                                // A null max length leaves the value as is;
                                                                                // otherwise only longer values are cut, so a max of
                                                                                // 5 turns "ABCDEFG" into "ABCDE" and leaves "ABC"
                                                                                // alone.
                                                                                if (maxLength != null &&
                                                                                    maxLength < value.Length)
                                                                                {
                                                                                    value = value.Substring(0,
                                                                                        maxLength.Value);
                                                                                }
                                                                            }
                                                                        }

                                                                        return value;
                                                                    }
                                                                }
                                                            }).ToArray());

                                                        // A skipped line moves on to the next row without
                                                        // touching the last-line slot, so the next written
                                                        // line is compared with the line before the skipped
                                                        // one.
                                                        if (isLineSkipped)
                                                        {
                                                            continue;
                                                        }

                                                        lock (lineCompareMap)
                                                        {
                                                            // Only adjacent duplicates are dropped: each line is
                                                            // compared with the last line written to the same
                                                            // writer, so lines A, A, B, A come out as A, B, A.
                                                            if (line !=
                                                                lineCompareMap[
                                                                    outputArguments
                                                                        .Item2]) //it's distinct when adjun different
                                                            {
                                                                appendWriter.WriteLine(
                                                                    line);
                                                                lineCompareMap[
                                                                        outputArguments
                                                                            .Item2] =
                                                                    line;
                                                            }
                                                        }
                                                    }
                                                }

                                                #endregion
                                            }
                                        }
                                    }
                                }
                            };
                            // Rows reach sync only through the delegate that getWriteHandler
                            // returns.
                            getWriteHandler(sync)(table, rows);
                        }; //handler.
                    }

                    // The same clusterStatus dictionary is passed for every batch, so anything
                    // kept in it carries over from one batch to the next.
                    baseURIs.TetrisController(uris, uriIndexMap, factorReader, sourceAction, tableClusterConfig,
                        puzzleConfig,
                        clusterStatus, shapeRefactorSamples, handler, outGoingRowCountInBatch,
                        outGoingRowTiggerByShapeSize, inputParallelOptions, outputParallelOptions);
                    // After each batch, DropExtrusable is called and a full garbage collection is
                    // forced before the next batch starts reading.
                    ObjectAccessor.DropExtrusable();
                    GC.Collect();
                } //while
            }
        }

        /// <summary>
        /// Builds one shape source and one lazy reader per URI of the batch, pairs them in order,
        /// and hands them with a new source cluster to the reader-array overload; baseURIs is used
        /// only for the total-count placeholder.
        /// </summary>
        public static void TetrisController<TReader>(this string[] baseURIs, string[] srcURIs,
            IDictionary<string, int> uriIndexMap,
            Func<string, PuzzleBoxShapeSource, Func<TReader>> factorReader,
            SourceAction<TReader> sourceAction,
            TableClusterConfig config,
            PuzzleConfig puzzleConfig,
            IDictionary<string, object> clusterStatus,
            HashSet<string> shapeRefactorSamples,
            Action<string, PuzzleBoxRow[]> handler,
            int outGoingRowCountInBatch, int outGoingRowTiggerByShapeSize,
            ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions)
        {
            #region Emit arguments

            // Covers every field of every table, computed once per batch and shared by every
            // source's row factory and by the source cluster.
            var shapeBoxMap = PopBoxShapeMap(config);

            // emitSource is invoked at once, so each URI gets its own environment map and
            // PuzzleBox set when ToArray runs.
            var shapeSources = srcURIs.Select(src =>
            {
                // The count placeholder holds the length of the whole URI list, not of the batch;
                // for a file at index 3 in uriIndexMap, the index placeholder is "3" and the
                // 1-based one "4".
                var emitSource = new Func<PuzzleBoxShapeSource>(() =>
                {
                    #region Emit other arguments

                    //emit uri index
                    var enviVariableMap = new Dictionary<string, string>
                    {
                        {
                            EnviVarPlaceholderMap[EnviVariableEntry.InputFileCount],
                            baseURIs.Length.ToString()
                        },
                        {
                            EnviVarPlaceholderMap[EnviVariableEntry.InputFileLocal],
                            Path.GetFileName(src)
                        },
                        {
                            EnviVarPlaceholderMap[EnviVariableEntry.InputFileIndex],
                            uriIndexMap[src].ToString()
                        },
                        {
                            EnviVarPlaceholderMap[EnviVariableEntry.InputFileIndex1Based],
                            (uriIndexMap[src] + 1).ToString()
                        }
                    };
                    //emit mutex name for shape
                    var unitedClusterShapeMutexNameMap = config.Tables.SelectMany(table => table.Fields)
                        .Where(field => !String.IsNullOrEmpty(field.ClusterShapeMutexName))
                        .ToDictionary(field => field, field => field.ClusterShapeMutexName)
                        ;

                    #endregion

                    // One PuzzleBox per table, all sharing this source's environment map. Mutex
                    // names are mapped per table by field source, and each distinct mutex is
                    // paired with the number of tables in the whole config having a field with
                    // that name: a mutex used in tables A and C counts 2 even in table A's box.
                    return new PuzzleBoxShapeSource(config.Tables.Select(table =>
                    {
                        //Build the mutex index map
                        var clusterShapeMutexNameMap = unitedClusterShapeMutexNameMap
                            .Where(item => table.Fields.Contains(item.Key))
                            .ToDictionary(item => item.Key.Source, item => item.Value);

                        // The first array lists every distinct non-empty source of the table; the
                        // second also leaves out fields marked IsShapeInvisibleInRow. Repeated
                        // sources collapse to one entry in both.
                        return new PuzzleBox(table.Name,
                            table.Fields.Select(field => field.Source).Where(source => !source.IsNullOrEmpty()).Distinct().ToArray(),
                            table.Fields.Where(field => !field.Source.IsNullOrEmpty() && !field.IsShapeInvisibleInRow).Select(field => field.Source).Distinct().ToArray(),
                            enviVariableMap,
                            DataflowGateHelper.FactorDefaultValueMap(table),
                            PuzzleBox.FactorClusterShapeKeyNameMap(table),
                            clusterShapeMutexNameMap,

                            #region FactorDistinctShapeSizeMap

                            clusterShapeMutexNameMap.Values.Distinct()
                                .ToDictionary(mutex => mutex,
                                    mutex =>
                                        config.Tables.Count(
                                            t =>
                                                t.Fields.Any(f => f.ClusterShapeMutexName == mutex))),

                            #endregion
                            table.ShapeDirector,
                            table.RowDirector);
                    }).ToArray(), () => //row instance
                    {
                        // Each new row gets every shape key of the cluster-wide map and starts
                        // with an empty value dictionary.
                        var keyMap = shapeBoxMap.Keys.ToArray();
                        var values = new PuzzleBoxRow(keyMap, new Dictionary<string, string>
                        {
                        });
                        return values;
                    }) {DEBUG_SOURCEFILE = src};
                });

                return emitSource();
            }).ToArray();

            // popSource hands out shapeSources through a captured counter starting at -1, so the
            // first call returns index 0; because Select runs in order inside ToArray, reader i is
            // paired with the source built for srcURIs[i].
            var popSrcIndex = -1;
            Func<PuzzleBoxShapeSource> popSource = () => shapeSources[++popSrcIndex];
            // factorReader returns a factory, so no reader exists yet; each is created when the
            // parallel loop invokes it.
            var readers = srcURIs.Select(source => factorReader(source, popSource())).ToArray();

            var sourceCluster = new PuzzleBoxShapeSourceCluster(shapeSources, shapeBoxMap, puzzleConfig, clusterStatus,
                outGoingRowTiggerByShapeSize);
            // Derived from the finished cluster and the config, so it must follow the cluster's
            // construction.
            var shapesWithAttriInUse = DataflowGateHelper.FactorShapesWithAttriInUse(sourceCluster, config);

            #endregion

            // Binds every per-run setting from PuzzleConfig, so the parallel loop only has to
            // supply a reader.
            Action<TReader> readerAction = reader => sourceAction(reader, puzzleConfig.IsTrimNameAtPostRead,
                puzzleConfig.IsTrimValueAtPostRead, shapesWithAttriInUse, shapeRefactorSamples,
                puzzleConfig.IsCloseSingleElement, puzzleConfig.XmlSampleTreeMap, sourceCluster, handler,
                outGoingRowCountInBatch, outputParallelOptions);

            // Both option sets pass through RecommendParallelOptions with a label for the input
            // and output side before the run starts.
            inputParallelOptions = inputParallelOptions.RecommendParallelOptions("Puzzle input MDOP:{0}");
            outputParallelOptions = outputParallelOptions.RecommendParallelOptions("Puzzle output MDOP:{0}");

            readers.TetrisController(readerAction, sourceCluster, handler, inputParallelOptions, outputParallelOptions);
        }

        /// <summary>
        /// Runs every reader factory through sourceAction in parallel and, once Parallel.ForEach
        /// has returned, closes the cluster a single time with the same handler.
        /// </summary>
        public static void TetrisController<TReader>(this Func<TReader>[] factorReader, Action<TReader> sourceAction,
            PuzzleBoxShapeSourceCluster sourceCluster,
            Action<string, PuzzleBoxRow[]> handler,
            ParallelOptions inputParallelOptions, ParallelOptions outputParallelOptions)
        {
            #region Conjure

            // With no options given, parallelism equals the reader count; an empty array uses 1
            // because ParallelOptions rejects a MaxDegreeOfParallelism of 0.
            inputParallelOptions = inputParallelOptions
                ?? new ParallelOptions {MaxDegreeOfParallelism= factorReader.Length == 0 ? 1 : factorReader.Length};

            #endregion
            Parallel.ForEach(factorReader, inputParallelOptions, //multithread limit                
                factory =>
                {
                    // Creating the reader happens inside the try as well, so a failure in either
                    // step for one source is logged as a warning and neither stops the other
                    // sources nor the final CloseCluster.
                    try
                    {
                        sourceAction(factory());
                    }
                    catch (Exception e)
                    {
                        SOLDERALogger.DEFAULT.Warn("source action failed", e);
                    }
                    // A source read to its end lets go of its stream (and HTTP connection) now.
                    ObjectAccessor.DropExtrusable();
                });

            // Parallel.ForEach returns only after every factory has run, so the cluster is closed
            // after all input of the batch is read.
            sourceCluster.CloseCluster(handler, outputParallelOptions);
        }

        /// <summary>
        /// Maps each field source to the names of the tables using it, in first-seen order and
        /// without repeats: fields x and y in table A and y in table B give x → [A] and y → [A, B].
        /// Empty sources are kept as a key here, unlike the PuzzleBox arrays; every source must be
        /// non-null for the dictionary lookup.
        /// </summary>
        public static IDictionary<string, IList<string>> PopBoxShapeMap(TableClusterConfig config)
        {
            var shapeBoxMap = new Dictionary<string, IList<string>>();
            foreach (var table in config.Tables)
            {
                foreach (var field in table.Fields)
                {
                    var shape = field.Source;
                    lock (shapeBoxMap)
                    {
                        if (!shapeBoxMap.ContainsKey(shape))
                            shapeBoxMap.Add(shape, new List<string>());
                    }

                    var box = table.Name;
                    var shapeBoxes = shapeBoxMap[shape];
                    lock (shapeBoxes)
                    {
                        if (!shapeBoxes.Contains(box))
                            shapeBoxes.Add(box);
                    }
                }
            }
            return shapeBoxMap;
        }

        #region RefundecyToBuild

        /// <summary>
        /// Trims only when isTrim is set; a null value stays null either way.
        /// </summary>
        public static string GetString(string value, bool isTrim)
        {
            return !isTrim ? value : value?.Trim();
        }

        /// <summary>
        /// When currentPath ends with any refactor sample, every matching sample is returned in the
        /// set's enumeration order and name is ignored; otherwise the result is the name alone,
        /// trimmed if asked. With samples {"b/c", "x"}, path "/a/b/c" gives ["b/c"] and "/a/d"
        /// gives [name].
        /// </summary>
        public static string[] GetShape(string name, bool isTrim, HashSet<string> shapeRefactorSamples,
            string currentPath)
        {
            var shape =
                shapeRefactorSamples.Where(s => currentPath.EndsWith(s))
                    .ToArray();
            return shape.Length > 0 ? shape : new[] {GetString(name, isTrim)};
        }

        #region Directors

        /// <summary>
        /// Shapes outside filterShape commit without checking their value; a shape inside it
        /// commits only when filterValue accepts the value, and a rejected value returns
        /// CollapseRows instead.
        /// </summary>
        public static PuzzleBox.ShapeDirector FactorShapeDirectorByShapeFilter(Func<string, bool> filterShape,
            Func<string, bool> filterValue)
        {
            return (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) =>
            {
                if (!filterShape(shape))
                    return PuzzleBox.ShapeRouting.CommitShape;
                var isAccept = filterValue(value);
                if (!isAccept)
                    return PuzzleBox.ShapeRouting.CollapseRows;
                return PuzzleBox.ShapeRouting.CommitShape;
            };
        }

        /// <summary>
        /// Folds a key shape and a value shape into one named shape: the key shape is skipped, and
        /// when the value shape arrives, its value is committed under shapeFormat filled with the
        /// key's value in falloutRow. If falloutRow holds k = "color", value shape v = "red" and
        /// format "attr_{0}" commit attr_color = red. Other shapes commit unchanged.
        /// </summary>
        public static PuzzleBox.ShapeDirector FactorShapeDirectorByKeyValue(string shapeName, string shapeValue,
            string shapeFormat)
        {
            return (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) =>
            {
                if (shape == shapeName)
                    return PuzzleBox.ShapeRouting.SkipShape;
                if (shape == shapeValue)
                {
                    commitShape(string.Format(shapeFormat, falloutRow.ShapeValueMap[shapeName]), value);
                    return PuzzleBox.ShapeRouting.SkipShape;
                }
                return PuzzleBox.ShapeRouting.CommitShape;
            };
        }

        /// <summary>
        /// Returns the row alone when filterRow accepts it and an empty array otherwise, so a
        /// rejected row yields no output rows.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByRowFilter(Func<PuzzleBoxRow, bool> filterRow)
        {
            return (row, box, clusterStatus, sourceStatus, falloutRow) => filterRow(row) ? new[] {row} : new PuzzleBoxRow[] {};
        }

        /// <summary>
        /// Numbers each distinct combination of filtered shape values: values are concatenated in
        /// map order without a separator, and an unseen combination gets the current count plus
        /// one, so combinations X, Y, X become 1, 2, 1. The counters live under statusKey in the
        /// container statusSelector picks from cluster and source status, which decides how widely
        /// numbering is shared. With no separator, "ab"+"c" and "a"+"bc" form the same key and
        /// share a number.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByCountCombine(Func<string, bool> filterShape,
            string shapeOutput, string statusKey,
            Func<IDictionary<string, object>, IDictionary<string, object>, IDictionary<string, object>> statusSelector)
        {
            return (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                var statusContainer = statusSelector(clusterStatus, sourceStatus);         

                var builder = new StringBuilder();
                row.ShapeValueMap.Where(item => filterShape(item.Key)).All(item =>
                {
                    builder.Append(item.Value);
                    return true;
                });
                var mutex = builder.ToString();
                IDictionary<string, int> keyNumbers;
                // The counter dictionary is created on first use under the container lock and
                // numbered under its own lock, so two new combinations arriving together still get
                // distinct numbers.
                lock (statusContainer)
                {
                    if (!statusContainer.ContainsKey(statusKey))
                        statusContainer.Add(statusKey,new Dictionary<string, int>());
                    keyNumbers = (IDictionary<string, int>) statusContainer[statusKey];
                }
                string number;
                lock (keyNumbers)
                {
                    if (!keyNumbers.ContainsKey(mutex))
                        keyNumbers.Add(mutex, keyNumbers.Count + 1);
                    number = keyNumbers[mutex].ToString();
                }
                // The number is written to shapeOutput and the same row is passed on as the only
                // result.
                row.WriteValue(shapeOutput, number, true);
                return new[] {row};
            };
        }

        /// <summary>
        /// Builds the same separator-free concatenation as the count director but writes its
        /// 32-character MD5-based encoding from EncodingHelper, so equal combinations get equal
        /// values without any shared counter.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorByCombineEncode(Func<string, bool> filterShape,
            string shapeOutput, string statusKey,
            Func<IDictionary<string, object>, IDictionary<string, object>, IDictionary<string, object>> statusSelector)
        {
            return (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                var statusContainer = statusSelector(clusterStatus, sourceStatus);

                var builder = new StringBuilder();
                row.ShapeValueMap.Where(item => filterShape(item.Key)).All(item =>
                {
                    builder.Append(item.Value);
                    return true;
                });
                var mutex = builder.ToString();

                var encoded = EncodingHelper.To32CharStringByMD5(mutex);
                row.WriteValue(shapeOutput, encoded, true);
                return new[] { row };
            };
        }

        /// <summary>
        /// Indexes rows by key value in a dictionary kept under storeName in the source status; for
        /// each key name in range with a non-empty value, the row is stored under that value, and a
        /// later row with the same value replaces it. Values of all key names share one dictionary,
        /// and the incoming row always passes on unchanged.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorStoreRowWithKey(string storeName, string[] keyNames)
        {
            return (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                PuzzleBoxRowStore byKeys;
                lock (sourceStatus)
                {
                    if (!sourceStatus.ContainsKey(storeName))
                        sourceStatus.Add(storeName, new Dictionary<string, PuzzleBoxRow>());

                    byKeys = (IDictionary<string, PuzzleBoxRow>) sourceStatus[storeName];
                }
                lock (byKeys)
                {
                    foreach (var keyName in keyNames)
                    {
                        if (row.IsShapeInRange(keyName))
                        {
                            var mutex = row.ShapeValueMap[keyName];
                            if (!mutex.IsNullOrEmpty())
                            {
                                byKeys[mutex] = row;
                            }
                        }
                    }
                }

                return new[] {row};
            };
        }

        /// <summary>
        /// Counterpart of the store director for the same storeName: the incoming row is replaced
        /// by the stored row found for the first key name, in keyNames order, whose non-empty value
        /// is in the store, and no rows are returned when none matches. Only rows stored earlier
        /// under the same sourceStatus can be found.
        /// </summary>
        public static PuzzleBox.RowDirector FactorRowDirectorRetrieveRowWithKey(string storeName, string[] keyNames)
        {
            return (row, box, clusterStatus, sourceStatus, falloutRow) =>
            {
                PuzzleBoxRowStore byKeys;
                lock (sourceStatus)
                {
                    // The store is created here as well, so a lookup before anything was stored
                    // returns an empty result instead of failing on a missing entry.
                    if (!sourceStatus.ContainsKey(storeName))
                        sourceStatus.Add(storeName, new Dictionary<string, PuzzleBoxRow>());

                    byKeys = (IDictionary<string, PuzzleBoxRow>) sourceStatus[storeName];

                }
                lock (byKeys)
                {
                    foreach (var keyName in keyNames)
                    {
                        if (row.IsShapeInRange(keyName))
                        {
                            var mutex = row.ShapeValueMap[keyName];
                            if (!mutex.IsNullOrEmpty() && byKeys.ContainsKey(mutex))
                            {
                                return new[] {byKeys[mutex]};
                            }
                        }
                    }
                    return new PuzzleBoxRow[] {};
                }
                
            };
        }

        #endregion

        #endregion

        #endregion
    }
}
