/*
 * Registers a set of delegates by name in ScriptConfig.RuntimeObjContext so a streaming pipeline
 * can find them, and defines those delegates. Two factor delegates wrap the pipeline's default
 * write handler and source action: one strips tab, newline and carriage-return characters from row
 * values before writing, the other logs each source file's position. Row directors derive key,
 * name and label columns from a row's ShapeValueMap, and shape directors decide for each incoming
 * shape whether it is committed or skipped. Shared state lives in the clusterStatus and
 * sourceStatus dictionaries under fixed keys, and directors lock a dictionary before they read it
 * or add to it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using SOLDERA.Common.API.StreamAdapter;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.StatementUp;


namespace SOLDERA.API.TORLENO
{
    public static class XSFTetris
    {
        /// <summary>
        /// Each delegate is stored under two keys, one with the XSF_STREAM prefix and one with the
        /// XSFCOMPACT or TORLENO prefix, so a lookup under either name returns the same delegate
        /// instance.
        /// </summary>
        public static void InitTransform()
        {
            //ZRW-8271 - TORLENO - common crossfire tetris between Qa and Prod 
            ScriptConfig.RuntimeObjContext["XSF_STREAMCOMPACT_CheckConnection"] = CheckConnection;
            ScriptConfig.RuntimeObjContext["XSF_STREAMCOMPACT_GetWriteHandler"] = GetWriteHandler;
            ScriptConfig.RuntimeObjContext["XSF_STREAMCOMPACT_GetSourceAction"] = GetSourceAction;
            ScriptConfig.RuntimeObjContext["XSF_STREAMRowDirector_AddRemoveMASTER"] = XSF_STREAMRowDirector_AddRemoveMASTER;
            ScriptConfig.RuntimeObjContext["XSF_STREAMShapeDirector_GS_COMPUTER_SYSTEM"] = XSF_STREAMShapeDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["XSF_STREAMRowDirector_GS_PROCESSOR"] = XSF_STREAMRowDirector_GS_PROCESSOR;
            ScriptConfig.RuntimeObjContext["XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM"] = XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM_PLUS"] = XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM_PLUS;
            ScriptConfig.RuntimeObjContext["XSF_STREAMShapeDirector_EXE_MASTER"] = XSF_STREAMShapeDirector_EXE_MASTER;
            ScriptConfig.RuntimeObjContext["XSF_STREAMRowDirector_EXE_MASTER"] = XSF_STREAMRowDirector_EXE_MASTER;

            // Second set of names for the same delegates as above; adding or removing a delegate
            // means changing both blocks so the two name sets stay in step.
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_CheckConnection"] = CheckConnection;
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_GetWriteHandler"] = GetWriteHandler;
            ScriptConfig.RuntimeObjContext["XSFCOMPACT_GetSourceAction"] = GetSourceAction;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_AddRemoveMASTER"] = XSF_STREAMRowDirector_AddRemoveMASTER;
            ScriptConfig.RuntimeObjContext["TORLENOShapeDirector_GS_COMPUTER_SYSTEM"] = XSF_STREAMShapeDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_PROCESSOR"] = XSF_STREAMRowDirector_GS_PROCESSOR;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_COMPUTER_SYSTEM"] = XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS"] = XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM_PLUS;
            ScriptConfig.RuntimeObjContext["TORLENOShapeDirector_EXE_MASTER"] = XSF_STREAMShapeDirector_EXE_MASTER;
            ScriptConfig.RuntimeObjContext["TORLENORowDirector_EXE_MASTER"] = XSF_STREAMRowDirector_EXE_MASTER;
        }

        /// <summary>
        /// Passed as the writer to every LogMsgHelper.WriteMsg call in this class.
        /// </summary>
        private static Action<string, Exception, int> writeLog = LogHelper.APIWriteLog;

        #region Variable
        /// <summary>
        /// Processor architectures the GS_COMPUTER_SYSTEM row director keeps, compared without
        /// regard to case; the array also serves as that director's lock object.
        /// </summary>
        static string[] supports = new string[] { "x64", "x86" };
        #endregion

        #region ShapeDirector
        /// <summary>
        /// Built once by the factory from a name shape, a value shape and a format template, and
        /// shared by the GS_COMPUTER_SYSTEM shape director. The template has the same form as the
        /// PROCESSOR_ARCHITECTURE column that the GS_COMPUTER_SYSTEM row director reads.
        /// </summary>
        static PuzzleBox.ShapeDirector directorByKeyValue =
            CrossFireTetris.FactorShapeDirectorByKeyValue("hwOSEnvironmentName", "hwOSEnvironmentValue", "hwOSEnvi@value[@name=\"{0}\"]");
        #endregion

        #region Common Facotr
        /// <summary>
        /// Reports success for any argument, null included, without touching the connection.
        /// </summary>
        static Func<object, bool> CheckConnection = connection => { return true; };
        /// <summary>
        /// Returns a decorator: given the pipeline's default write handler, it yields a handler
        /// that cleans each row and then calls the default. The user dictionary is read once per
        /// GetWriteHandler call and is shared by every handler it produces.
        /// </summary>
        static Func<dynamic, Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler>> GetWriteHandler = connection =>
        {
            var userDict = connection.Context.GetUserDictionary();
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-GetWriteHandler", null,
              -9, writeLog, userDict);

           
            // Rounds a row count down to a multiple of 1000, with 1000 as the floor. For example,
            // 2500 rows gives 2500 / 1000 = 2 and "<= 2000", and 500 rows gives 0, which is raised
            // to 1, so "<= 1000". Counts of 0 or 1 take the "==" form instead.
            var bulkLevelSize = 1000;
            Func<int, int> getBulkLevel = size => size / bulkLevelSize;
            Func<string, int, String> getBulkMsg = (table,size) =>
            {
                if (size <= 1)
                {
                    return string.Format("{0} with lines == {1} written", table, size);
                }
                var bulkLevel = getBulkLevel(size);
                bulkLevel = bulkLevel < 1 ? 1 : bulkLevel;
                return string.Format("{0} with lines <= {1} written", table, bulkLevel * bulkLevelSize);
            };

            Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> writeHandeler = writeHandelerDefault =>
            {
                return (table, rows) =>
                {
                    foreach (var row in rows)
                    {
                        // Locks the same map object the row directors lock. The keys are copied to
                        // an array first because assigning a dictionary entry while enumerating
                        // its Keys would break the enumeration. Null or empty values are left as
                        // they are.
                        lock (row.ShapeValueMap)
                        {
                            foreach (var key in row.ShapeValueMap.Keys.ToArray())
                            {
                                var value = row.ShapeValueMap[key];
                                if (!string.IsNullOrEmpty(value))
                                {
                                    row.ShapeValueMap[key] = value.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                                }
                            }
                        }
                    }
                    // The default handler runs after the cleaning, so it receives the stripped
                    // values. Both log messages come only after it returns: the exact count at
                    // level 4, then the rounded bulk message at level 3 with a token.
                    writeHandelerDefault(table, rows);
                    LogMsgHelper.WriteMsg(string.Format("{0} with {1} lines written", table, rows.Length),
                        null, 4, writeLog, userDict);
                    LogMsgHelper.WriteMsg(getBulkMsg(table, rows.Length),
                        null, 3, writeLog, userDict, "@LogMsgHelper@WriteMsg@TokenLoged@03");
                };
            };
            return writeHandeler;

        };
        /// <summary>
        /// The first call on a connection stores a copy of its sources in the user dictionary, and
        /// later calls reuse that stored list even if their sources differ. The total in the log
        /// message comes from the current call's array. FindIndex returns -1 for a file that is not
        /// in the stored list, so such a file is logged as position 0. For example, the third of
        /// five files logs "path:3/5".
        /// </summary>
        static Func<dynamic, string[], Func<CrossFireTetris.FactorSourceAction, CrossFireTetris.FactorSourceAction>> GetSourceAction = (connection, sources) =>
        {
            var userDict = connection.Context.GetUserDictionary();
            if (!userDict.ContainsKey("@GetSourceAction@SourcesList"))
            {
                userDict.Add("@GetSourceAction@SourcesList", sources.ToList());
            }
            var sourcesList = (List<string>)userDict["@GetSourceAction@SourcesList"];

            Func<CrossFireTetris.FactorSourceAction, CrossFireTetris.FactorSourceAction> sourceActionDefault =
                factorSourceActionDefault =>
                {
                    return pathSeparator =>
                    {
                        // The default action is built once for each path separator, outside the
                        // per-reader action, so every reader handled through this separator shares
                        // the same inner action.
                        var sourceActionDefaultInner = factorSourceActionDefault(pathSeparator);
                        return (reader, isTrimNameAtPostRead,
                                isTrimValueAtPostRead, shapesWithAttriInUse,
                                shapeRefactorSamples, isCloseSingleElement,
                                sampleTreeMap, sourceCluster, shapeHandeler,
                                outGoingRowCountInBatch, outputParallelOptions) =>
                            {

                                // The progress message is written before the default action reads
                                // the source, so it appears even if reading then fails.
                                LogMsgHelper.WriteMsg(string.Format("{0}:{1}/{2}", reader.Source.DEBUG_SOURCEFILE,
                                                                    sourcesList.FindIndex(s => s == reader.Source.DEBUG_SOURCEFILE) + 1,
                                                                    sources.Length),
                                                    null,
                                                    9, writeLog, userDict);

                                sourceActionDefaultInner(reader, isTrimNameAtPostRead,
                                                            isTrimValueAtPostRead, shapesWithAttriInUse,
                                                            shapeRefactorSamples, isCloseSingleElement,
                                                            sampleTreeMap, sourceCluster, shapeHandeler,
                                                            outGoingRowCountInBatch, outputParallelOptions);
                            };
                    };
                };
            return sourceActionDefault;
        };
        #endregion

        #region RowDirector
        static PuzzleBox.RowDirector XSF_STREAMRowDirector_AddRemoveMASTER = (row, box, clusterStatus, sourceStatus, falloutRow) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-XSF_STREAMRowDirector_AddRemoveMASTER", null,
              -9, writeLog, clusterStatus);

            var valueMap = row.ShapeValueMap;
            // Missing keys read as "", so absent columns add nothing to the concatenations below.
            Func<string, string> v = name => valueMap.ContainsKey(name) ? valueMap[name] : "";
            string uniqueString;
            lock (valueMap)
            {
                uniqueString = string.Join("$^&", new[]{
                    v("application@name") + v("partialapp@name") + v("hwOSInstalledAppName") + v("hwOSWMISoftwareFeatureProductName") + v("hwOSWMISoftwareFeatureName"),
                    v("application@publisher") + v("partialapp@publisher") + v("hwOSInstalledAppPublisher") + v("hwOSWMISoftwareFeatureVendor"),
                    v("application@version") + v("partialapp@version") + v("hwOSInstalledAppVersion") + v("hwOSWMISoftwareFeatureVersion") + v("application@maindir") + v("partialapp@maindir") + v("hwOSInstalledAppInstallDir")
                }.Where(item => !string.IsNullOrEmpty(item)));
            }
            // @DisplayName is written only when the row has that shape in range. It takes the
            // installed app name, or the description if the name is empty, and "" if both are
            // empty.
            if (row.IsShapeInRange("@DisplayName"))
            {
                row.WriteValue("@DisplayName", new[] { v("hwOSInstalledAppName"), v("hwOSInstalledAppDescription") }
                                   .Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", isOverwrite: true);
            }
            // Unlike @DisplayName, these two columns are always overwritten, with the first
            // non-empty candidate in the order listed, or "" if none is set.
            row.WriteValue("@GS_lastUsed", new[] { v("application@usagelastused"), v("application@lastUsed"), v("partialapp@usagelastused"), v("partialapp@lastUsed") }
                                .Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", isOverwrite: true);
            row.WriteValue("@GS_licencedbyrelease", new[] { v("application@licencedbyrelease"), v("application@releaseid"), v("partialapp@licencedbyrelease"), v("partialapp@releaseid") }
                                .Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", isOverwrite: true);
            // The key is always written, even when every group is empty and uniqueString is "".
            row.WriteValue("@ADDREMOVE_KEY", EncodingHelper.To32CharStringByMD5(uniqueString), isOverwrite: true);
            return new[] { row };
        };
        static PuzzleBox.RowDirector XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM = (row, box, clusterStatus, sourceStatus, falloutRow) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM", null,
              -9, writeLog, clusterStatus);

            var valueMap = row.ShapeValueMap;
            Func<string, string> v = name => valueMap.ContainsKey(name) ? valueMap[name] : "";

            string systemType;
            lock (valueMap)
            {
                // Read with the indexer rather than v, so a missing key is not turned into ""; a
                // null value skips the architecture check below.
                systemType = valueMap["hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]"];
                row.WriteValue("@key", string.Join("$^&", new[] {
                                    new[] { v("@Model0"), v("hwBiosMachineModel") }
                                    .Where(item => !string.IsNullOrEmpty(item)).FirstOrDefault() ?? "",
                                    v("@SrcUriIndex1Based") }), isOverwrite: true);
            }
            lock (supports)
            {
                if (systemType != null)
                {
                    // A value outside supports is cleared by writing null. For example, "AMD64" is
                    // cleared, while "X86" is kept because the comparison ignores case.
                    if (!supports.Any(s => string.Equals(s, systemType, StringComparison.OrdinalIgnoreCase)))
                    {
                        row.WriteValue("hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", null, isOverwrite: true);
                    }
                }
            }
            return new[] { row };
        };
        /// <summary>
        /// Logs, then passes every argument unchanged to the shared key/value shape director and
        /// returns its routing.
        /// </summary>
        static PuzzleBox.ShapeDirector XSF_STREAMShapeDirector_GS_COMPUTER_SYSTEM = (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-XSF_STREAMShapeDirector_GS_COMPUTER_SYSTEM", null,
              -9, writeLog, clusterStatus);

            return directorByKeyValue(box, clusterStatus, sourceStatus, falloutRow,
                                        commitShape, completeRow, covariant, shape, value);
        };

        static PuzzleBox.RowDirector XSF_STREAMRowDirector_GS_PROCESSOR = (row, box, clusterStatus, sourceStatus, falloutRow) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-GS_PROCESSOR", null, -9, writeLog, clusterStatus);

            var valueMap = row.ShapeValueMap;
            lock (valueMap)
            {
                row.WriteValue("@DeviceID0", "CPU" + valueMap["hwCPUPhysicalId"], true);
            }

            System.Collections.Generic.IDictionary<int, int> counterMap;
            lock (sourceStatus)
            {
                // The counter map is created on first use and kept in sourceStatus, so numbering
                // starts again at 1 for each source.
                if (!sourceStatus.ContainsKey("@GS_PROCESSOR_SD_CounterMap"))
                {
                    sourceStatus.Add("@GS_PROCESSOR_SD_CounterMap", new Dictionary<int, int>());
                }
                counterMap = (System.Collections.Generic.IDictionary<int, int>)sourceStatus["@GS_PROCESSOR_SD_CounterMap"];
            }
            var core = 0;
            // CPUCore
            lock(valueMap)
            {
                try
                {
                    // With hwCPUCount 8 and hwPhysicalCPUCount 2, core is 4. Any exception here,
                    // such as a parse failure or a zero physical count, is swallowed: core stays 0
                    // and @Name0 is not written because its write comes after the division.
                    core = int.Parse(valueMap["hwCPUCount"]) / int.Parse(valueMap["hwPhysicalCPUCount"]);
                    row.WriteValue("@Name0", new[] { valueMap["hwCPUDescription"], valueMap["hwCPU"] }
                            .Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", isOverwrite: true);
                }
                catch
                {
                }
            }
            lock (counterMap)
            {
                if (!counterMap.ContainsKey(core))
                {
                    // The first distinct core value seen gets Socket1 and the next distinct value
                    // gets Socket2. A later row with an already-seen value reuses that value's
                    // number, so two rows with 4 cores each both get Socket1.
                    counterMap.Add(core, counterMap.Count + 1);
                }
                row.WriteValue("@SocketDesignation0", "Socket" + counterMap[core], true);
            }

            return new[] { row };
        };
         static PuzzleBox.RowDirector XSF_STREAMRowDirector_GS_COMPUTER_SYSTEM_PLUS = (row, box, clusterStatus, sourceStatus, falloutRow) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-GS_COMPUTER_SYSTEM", null, -9, writeLog, clusterStatus);

            var valueMap = row.ShapeValueMap;
            Func<string, string> v = name => valueMap.ContainsKey(name) ? valueMap[name] : "";
            lock (valueMap)
            {
                row.WriteValue("@Model0", new[] { string.Join(" ", new[] { v("hwsmbiosProductName"), v("hwsmbiosSystemSKUNumber") }
                                                          .Where(item => !string.IsNullOrEmpty(item))),
                                                  v("hwBiosMachineModel"),
                                             }.Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", isOverwrite: true);
            }

            System.Collections.Generic.IDictionary<string, ScriptConfig> scriptMap;
            lock (clusterStatus)
            {
                scriptMap = (System.Collections.Generic.IDictionary<string, ScriptConfig>)clusterStatus["@@@ScriptMap"];
            }
            PuzzleBox.RowDirector computerSystemRowDirector;
            lock(scriptMap)
            {
                // Single() throws unless exactly one key in the cluster's script map ends with
                // RowDirector_GS_COMPUTER_SYSTEM. The director found there produces the final
                // rows.
                computerSystemRowDirector = scriptMap[scriptMap.Keys.Where(i => i.EndsWith("RowDirector_GS_COMPUTER_SYSTEM")).Single()].Value as PuzzleBox.RowDirector;
            }
            return computerSystemRowDirector(row, box, clusterStatus, sourceStatus, falloutRow);
        };
             
        /// <summary>
        /// Tracks in sourceStatus whether the current file name ends in ".exe". When a new
        /// file@name shape arrives, every row waiting in box.Incompletes is finished or dropped
        /// before the flag is updated for the new file.
        /// </summary>
        static PuzzleBox.ShapeDirector XSF_STREAMShapeDirector_EXE_MASTER = (box, clusterStatus, sourceStatus, falloutRow, commitShape, completeRow, covariant, shape, value) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-ShapeDirectorScript-EXE_MASTER", null, -9, writeLog, clusterStatus);
            var valueMap = falloutRow.ShapeValueMap;
            lock (sourceStatus)
            {
                if (!sourceStatus.ContainsKey("@.exe"))
                {
                    sourceStatus.Add("@.exe", false);
                }
            }

            if (shape == "file@name")
            {
                PuzzleBoxRow[] rows;
                lock (box.Incompletes)
                {
                    // Works on a snapshot so the list can be modified inside the loop.
                    rows = box.Incompletes.ToArray();
                }
                foreach (var completedRow in rows)
                {
                    var rowValueMap = completedRow.ShapeValueMap;
                    lock (rowValueMap)
                    {
                        if (!string.IsNullOrEmpty(rowValueMap["file@name"]))
                        {
                            var builder = new StringBuilder();
                            // All() with an always-true predicate is used here only to visit every
                            // file@ and verinfo@value[ entry. The concatenation follows the map's
                            // enumeration order.
                            rowValueMap.Where(item => item.Key.StartsWith("file@") || item.Key.StartsWith("verinfo@value["))
                                .All(item =>
                                {
                                    builder.Append(item.Value);
                                    return true;
                                });
                            var fileSignature = builder.ToString();
                            System.Collections.Generic.IDictionary<string, int> fileIdMap;
                            lock (clusterStatus)
                            {
                                if (!clusterStatus.ContainsKey("@ProductFileInfo_FileIdMap"))
                                {
                                    clusterStatus.Add("@ProductFileInfo_FileIdMap", new Dictionary<string, int>());
                                }
                                // The id map sits in clusterStatus, so rows with identical
                                // signatures get the same @FileId across sources. The first
                                // distinct signature gets 1, the next gets 2, and so on.
                                fileIdMap = (System.Collections.Generic.IDictionary<string, int>)clusterStatus["@ProductFileInfo_FileIdMap"];
                            }
                            lock (fileIdMap)
                            {
                                if (!fileIdMap.ContainsKey(fileSignature))
                                {
                                    fileIdMap.Add(fileSignature, fileIdMap.Count + 1);
                                }
                                completedRow.WriteValue("@FileId", "" + fileIdMap[fileSignature], true);
                            }

                            // The fallout row's data is combined into the row before it is handed
                            // to completeRow.
                            PuzzleBox.CombineWithFallout(completedRow, falloutRow);
                            completeRow(completedRow);
                        }
                        // Every row in the snapshot is removed, including rows with an empty
                        // file@name, so those are dropped without being completed.
                        lock (box.Incompletes)
                        {
                            box.Incompletes.Remove(completedRow);
                        }
                    }
                }
                lock (sourceStatus)
                {
                    // A null name or one not ending in ".exe" (in any case) turns the flag off and
                    // drops the following shapes.
                    sourceStatus["@.exe"] = value != null && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
                }
            }
            lock (sourceStatus)
            {
                // This check follows the flag update above, so a file@name shape that does not end
                // in ".exe" is skipped too, along with later shapes of that file.
                if (!((bool)sourceStatus["@.exe"])) return PuzzleBox.ShapeRouting.SkipShape;
            }
            if (shape == "verinfo@value")
            {
                lock (valueMap)
                {
                    // The name comes from the fallout row's current verinfo@name. A name X
                    // produces the extra shape verinfo@value[@name="X"] in addition to the plain
                    // shape, for which CommitShape is still returned below.
                    commitShape(string.Format("verinfo@value[@name=\"{0}\"]", valueMap["verinfo@name"]), value);
                }
            }
            return PuzzleBox.ShapeRouting.CommitShape;
        };
        static PuzzleBox.RowDirector XSF_STREAMRowDirector_EXE_MASTER = (row, box, clusterStatus, sourceStatus, falloutRow) =>
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-EXE_MASTER", null, -9, writeLog, clusterStatus);

            var valueMap = row.ShapeValueMap;
            lock (valueMap)
            {
                return (string.IsNullOrEmpty(valueMap["@FileId"]) ? new PuzzleBoxRow[] { } : new[] { row });
            }
        };

        #endregion
    }
}
