/*
 * Supplies pluggable delegates for a pipeline that turns parsed source records into table rows.
 * The write-handler wrapper strips tabs and line breaks from row values in place, then calls the
 * default writer and logs row counts. The source-action wrapper logs each source file's position
 * in a list kept in the connection's user dictionary. Row directors derive key, name, socket and
 * model columns from a row's shape values and return the rows to keep. Shape directors decide, for
 * each incoming shape, whether it is committed or skipped. Counters and flags are shared through
 * the clusterStatus and sourceStatus dictionaries, with a lock taken on each dictionary before it
 * is read or changed.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.StatementUp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DirectorCommitShape = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.DirectorCommitShape;
using DirectorCompleteRow = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.DirectorCompleteRow;
using FactorSourceAction = SOLDERA.API.TORLENO.AbstractCollider.CrossFireTetris.FactorSourceAction;
using FactorWriteHandeler = SOLDERA.API.TORLENO.AbstractCollider.CrossFireTetris.FactorWriteHandeler;
using RowDirector = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.RowDirector;
using ShapeDirector = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.ShapeDirector;
using ShapeRouting = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox.ShapeRouting;

namespace SOLDERA.API.TORLENO.XSFxml2TableCSV
{
    public static class TORLENOXmlTetris
    {
        #region helper var

        /// <summary>
        /// The default logger does nothing. Every LogMsgHelper call in this class is handed this
        /// field, so log output appears only after a caller assigns a real delegate.
        /// </summary>
        public static Action<string, Exception, int> writeLog = (msg, ex, level) => { };
        /// <summary>
        /// These are the architecture values the COMPUTER_SYSTEM row director keeps, compared
        /// ignoring case. The array is also used as that director's lock object.
        /// </summary>
        public static string[] supports = new string[] { "x64", "x86" };
        /// <summary>
        /// Built once from a name shape, a value shape and a format template. The template's {0}
        /// placeholder has the same form as the PROCESSOR_ARCHITECTURE key that the COMPUTER_SYSTEM
        /// row director reads.
        /// </summary>
        public static ShapeDirector directorByKeyValue = AbstractCollider.CrossFireTetris.FactorShapeDirectorByKeyValue(
            "hwOSEnvironmentName", "hwOSEnvironmentValue", "hwOSEnvi@value[@name=\"{0}\"]");

        /// <summary>
        /// By default, every connection passes the check.
        /// </summary>
        public static Func<object, bool> CheckConnection = (object connection) => { return true; };
        /// <summary>
        /// The connection is accessed dynamically, so it must expose Context.GetUserDictionary() at
        /// run time or the binder throws. The result is a wrapper that takes the default write
        /// handler and returns a cleaning and logging handler around it.
        /// </summary>
        public static Func<object, Func<FactorWriteHandeler, FactorWriteHandeler>> GetWriteHandler = (object connection) =>
        {
            dynamic userDict = ((dynamic)connection).Context.GetUserDictionary();

            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-GetWriteHandler", null, -9, writeLog, userDict);

            #region write bulk param
            int bulkLevelSize = 1000;
            // Integer division rounds down. For example, 2500 rows gives level 2.
            Func<int, int> getBulkLevel = size => size / bulkLevelSize;
            Func<string, int, string> getBulkMsg = (table, size) =>
            {
                // With zero or one row, the exact count is reported instead of a bulk bucket.
                if (size <= 1)
                {
                    return string.Format("{0} with lines == {1} written", table, size);
                }

                int bulkLevel = getBulkLevel(size);

                // Counts from 2 to 999 give level 0, which is raised to 1 so the message reads "<=
                // 1000". A count of 2500 gives 2 * 1000 and reads "<= 2000".
                bulkLevel = bulkLevel < 1 ? 1 : bulkLevel;

                return string.Format("{0} with lines <= {1} written", table, bulkLevel * bulkLevelSize);
            };
            #endregion

            return (writeHandelerDefault) => new FactorWriteHandeler((table, rows) =>
            #region write handel remove linefeeds
            {
                foreach (PuzzleBoxRow row in rows)
                {
                    // The keys are copied to an array first because values are reassigned during
                    // the loop, and enumerating a Dictionary's live Keys while changing it throws.
                    lock (row.ShapeValueMap)
                    {
                        foreach (string shape in row.ShapeValueMap.Keys.ToArray())
                        {
                            string value = row.ShapeValueMap[shape];
                            // Null and empty values are left untouched.
                            if (!string.IsNullOrEmpty(value))
                            {
                                // The first pattern is a literal tab character. Values are changed
                                // in place, so the default writer and anything holding these rows
                                // see the cleaned text.
                                row.ShapeValueMap[shape] = value.
                                    Replace(@"	", "").
                                    Replace("\n", "").
                                    Replace("\r", "");
                            }
                        }
                    }
                }

                // Cleaning has to finish before this call. Both log messages come after it, so a
                // writer that throws logs nothing.
                writeHandelerDefault(table, rows);

                LogMsgHelper.WriteMsg(
                    string.Format("{0} with {1} lines written", table, rows.Length), null, 4, writeLog, userDict);

                // This message reports a rounded bucket from getBulkMsg rather than the exact
                // count, and it carries an extra token argument.
                LogMsgHelper.WriteMsg(getBulkMsg(table, rows.Length), null,
                    3, writeLog, userDict, "@LogMsgHelper@WriteMsg@TokenLoged@03");
            });
            #endregion
        };
        /// <summary>
        /// The first call per user dictionary stores its sources list. Later calls reuse that
        /// stored list even if their own array differs, while the total in the log message always
        /// comes from the current call's array.
        /// </summary>
        public static Func<object, string[], Func<FactorSourceAction, FactorSourceAction>> GetSourceAction = (object connection, string[] sources) =>
        {
            dynamic userDict = ((dynamic)connection).Context.GetUserDictionary();

            if (!userDict.ContainsKey("@GetSourceAction@SourcesList"))
            {
                userDict.Add("@GetSourceAction@SourcesList", sources.ToList());
            }

            List<string> sourcesList
                = userDict["@GetSourceAction@SourcesList"];

            // The returned wrapper keeps the default source action and only adds one log line
            // before delegating to it.
            return (factorSourceActionDefault) => new FactorSourceAction(pathSeparator =>
            {
                AbstractCollider.CrossFireTetris.SourceAction<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>> sourceActionDefault = factorSourceActionDefault(pathSeparator);
                return (reader, isTrimNameAtPostRead, isTrimValueAtPostRead, shapesWithAttriInUse, shapeRefactorSamples, isCloseSingleElement,
                    sampleTreeMap, sourceCluster, shapeHandeler, outGoingRowCountInBatch, outputParallelOptions) =>
                #region LogMsgHelper
                {
                    // FindIndex plus one gives a 1-based position, and a file missing from the
                    // stored list shows as 0. For example, the third of five files logs
                    // "path:3/5".
                    LogMsgHelper.WriteMsg(
                        string.Format("{0}:{1}/{2}",
                        reader.Source.DEBUG_SOURCEFILE, sourcesList.FindIndex(s => (s == reader.Source.DEBUG_SOURCEFILE)) + 1, sources.Length), null, 9, writeLog, userDict);
                    #endregion

                    // All arguments are passed through unchanged, so logging is the only added
                    // behaviour.
                    sourceActionDefault(reader, isTrimNameAtPostRead, isTrimValueAtPostRead, shapesWithAttriInUse, shapeRefactorSamples, isCloseSingleElement,
                        sampleTreeMap, sourceCluster, shapeHandeler, outGoingRowCountInBatch, outputParallelOptions);
                };
            });
        };
        #endregion

        #region XLine - MASTER
        /// <summary>
        /// Builds an add/remove key from three groups of name, publisher and version/directory
        /// shapes, then fills display name, last-used and release columns.
        /// </summary>
        public static RowDirector TORLENORowDirector_AddRemoveMASTER = (PuzzleBoxRow row, PuzzleBox box,
            IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow) =>
        #region LogMsgHelper
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-TORLENORowDirector_AddRemoveMASTER", null, -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
            #endregion

            IDictionary<string, string> iDict = row.ShapeValueMap;
            Func<string, string> getShape = name =>
            #region getShapeByContainsKey
            {
                // A missing shape counts as an empty string, so the concatenations below never see
                // null from absent keys.
                return iDict.ContainsKey(name) ? iDict[name] : "";
            };
            #endregion

            // The initial value is used only as the join separator and is then replaced by the
            // joined text.
            string key = "$^&";
            lock (iDict)
            {
                // Within each group, the alternative sources are concatenated with no separator,
                // so whichever ones are present simply run together.
                string[] keys = new string[]
                {
                    getShape("application@name")
                    + getShape("partialapp@name")
                    + getShape("hwOSInstalledAppName")
                    + getShape("hwOSWMISoftwareFeatureProductName")
                    + getShape("hwOSWMISoftwareFeatureName"),
                    getShape("application@publisher")
                    + getShape("partialapp@publisher")
                    + getShape("hwOSInstalledAppPublisher")
                    + getShape("hwOSWMISoftwareFeatureVendor"),
                    getShape("application@version")
                    + getShape("partialapp@version")
                    + getShape("hwOSInstalledAppVersion")
                    + getShape("hwOSWMISoftwareFeatureVersion")
                    + getShape("application@maindir")
                    + getShape("partialapp@maindir")
                    + getShape("hwOSInstalledAppInstallDir")
                };

                // Empty groups are dropped before joining. For example, name "A", no publisher and
                // version "1.0" give "A$^&1.0".
                key = string.Join(key, keys.Where(item => !string.IsNullOrEmpty(item)));
            }
            // The stored @ADDREMOVE_KEY is the output of this conversion, not the joined text.
            key = EncodingHelper.To32CharStringByMD5(key);
            // @DisplayName is written only when that shape is in range. Its value is the
            // installed-app name, or the description when the name is empty, or "".
            if (row.IsShapeInRange("@DisplayName"))
            {
                #region "@DisplayName=  hwOSInstalledAppName;hwOSInstalledAppDescription;"
                row.WriteValue("@DisplayName", new string[]
                {getShape("hwOSInstalledAppName"), getShape("hwOSInstalledAppDescription")}.
                Where(name => !string.IsNullOrEmpty(name)).FirstOrDefault() ?? "", true);
                #endregion
            }

            #region "@GS_lastUsed = application@usagelastused,application@lastUsed,partialapp@usagelastused,partialapp@lastUsed;"
            // The first non-empty value is taken in the listed order, and "" is used when all are
            // empty. Unlike @DisplayName, this is written without a range check.
            row.WriteValue("@GS_lastUsed", new string[]
            {getShape("application@usagelastused"), getShape("application@lastUsed"),
            getShape("partialapp@usagelastused"), getShape("partialapp@lastUsed")}.
            Where(name => !string.IsNullOrEmpty(name)).
            FirstOrDefault() ?? "", true);
            #endregion

            #region "@GS_licencedbyrelease = application@licencedbyrelease,application@releaseid,partialapp@licencedbyrelease,partialapp@releaseid;"
            row.WriteValue("@GS_licencedbyrelease", new string[]
            {getShape("application@licencedbyrelease"), getShape("application@releaseid"),
            getShape("partialapp@licencedbyrelease"), getShape("partialapp@releaseid")}.
            Where(name => !string.IsNullOrEmpty(name)).
            FirstOrDefault() ?? "", true);
            #endregion

            row.WriteValue("@ADDREMOVE_KEY", key, true);

            // The row passes through as a single-element result.
            return new[] { row };
        };
        #endregion

        #region XLine - COMPUTER_SYSTEM
        /// <summary>
        /// Clears the processor-architecture value when it is not one of the supported values.
        /// </summary>
        public static RowDirector TORLENORowDirector_GS_COMPUTER_SYSTEM = (PuzzleBoxRow row, PuzzleBox box,
            IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow) =>
        {
            #region LogMsgHelper
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-TORLENORowDirector_GS_COMPUTER_SYSTEM", null, -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
            #endregion

            IDictionary<string, string> iDict = row.ShapeValueMap;
            string systemType;
            lock (iDict)
            {
                // The value is read directly through the indexer, with no ContainsKey guard like
                // the getShape helpers elsewhere.
                systemType
                    = iDict["hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]"];
            }

            lock (supports)
            {
                // A null value is left as it is. "X86" is kept because the match ignores case,
                // while "AMD64" is overwritten with null.
                if (systemType != null)
                {
                    if (!supports.Any(s => string.Equals(s, systemType, StringComparison.OrdinalIgnoreCase)))
                    {
                        row.WriteValue("hwOSEnvi@value[@name=\"PROCESSOR_ARCHITECTURE\"]", null, true);
                    }
                }
            }

            return new[] { row };
        };

        /// <summary>
        /// Logs the call and then delegates every argument to the shared key/value director.
        /// </summary>
        public static ShapeDirector TORLENOShapeDirector_GS_COMPUTER_SYSTEM
            = (PuzzleBox box, IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus,
            PuzzleBoxRow falloutRow, DirectorCommitShape commitShape, DirectorCompleteRow completeRow, bool covariant,
            string shape, string value) =>
            #region LogMsgHelper
            {
                LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-TORLENOShapeDirector_GS_COMPUTER_SYSTEM", null, -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
                #endregion

                return directorByKeyValue(box,
                    clusterStatus, sourceStatus,
                    falloutRow, commitShape, completeRow,
                    covariant, shape, value);
            };
        #endregion

        #region XLine - PROCESSOR
        public static RowDirector TORLENORowDirector_GS_PROCESSOR
            = (PuzzleBoxRow row, PuzzleBox box,
            IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow) =>
            #region LogMsgHelper
            {
                LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-GS_PROCESSOR", null, -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
                #endregion

                IDictionary<string, string> iDict = row.ShapeValueMap;

                lock (iDict)
                {
                    // For example, physical id "0" gives "CPU0".
                    row.WriteValue("@DeviceID0", "CPU" + iDict["hwCPUPhysicalId"], true);
                }

                IDictionary<int, int> socketDesignationMap = default(IDictionary<int, int>);

                // The counter map is created on first use and kept in sourceStatus, so socket
                // numbering restarts for each sourceStatus dictionary.
                lock (sourceStatus)
                {
                    if (!sourceStatus.ContainsKey("@GS_PROCESSOR_SD_CounterMap"))
                    {
                        sourceStatus.Add("@GS_PROCESSOR_SD_CounterMap", new Dictionary<int, int>());
                    }
                    socketDesignationMap = (IDictionary<int, int>)sourceStatus["@GS_PROCESSOR_SD_CounterMap"];
                }

                // This stays 0 when parsing fails before the assignment below.
                int physicalCPUCount = 0;

                #region added
                try
                {
                    lock (iDict)
                    {
                        // This uses integer division. For example, hwCPUCount 8 and
                        // hwPhysicalCPUCount 2 give 4. A missing key, non-numeric text or a zero
                        // divisor is swallowed by the empty catch. If the failure happens in the
                        // @Name0 lookup instead, the ratio is already set but the name is not
                        // written.
                        physicalCPUCount = int.Parse(iDict["hwCPUCount"]) / int.Parse(iDict["hwPhysicalCPUCount"]);
                        // @Name0 prefers the CPU description and falls back to the hwCPU value
                        // when the description is empty.
                        row.WriteValue("@Name0", new string[]
                        {iDict["hwCPUDescription"], iDict["hwCPU"]}.
                        Where(name => !string.IsNullOrEmpty(name)).
                        FirstOrDefault() ?? "", true);
                    }
                }
                catch { }
                #endregion

                // Sockets are numbered by the first appearance of each ratio value, not by
                // physical id. Ratios 4, 4 and 2 give Socket1, Socket1 and Socket2.
                lock (socketDesignationMap)
                {
                    if (!socketDesignationMap.ContainsKey(physicalCPUCount))
                    {
                        socketDesignationMap.Add(physicalCPUCount, socketDesignationMap.Count + 1);
                    }

                    row.WriteValue("@SocketDesignation0", "Socket" + socketDesignationMap[physicalCPUCount], true);
                }

                return new[] { row };
            };
        #endregion

        #region XLine - COMPUTER_SYSTEM_VP
        public static RowDirector TORLENORowDirector_GS_COMPUTER_SYSTEM_PLUS
            = (PuzzleBoxRow row, PuzzleBox box,
            IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus,
            PuzzleBoxRow falloutRow) =>
        #region LogMsgHelper
        {
            LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-GS_COMPUTER_SYSTEM", null,
                -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
            #endregion

            IDictionary<string, string> iDict = row.ShapeValueMap;

            #region GetShape = value of the shape or empty
            Func<string, string> getShape = name =>
            {
                return iDict.ContainsKey(name) ? iDict[name] : "";
            };
            #endregion

            lock (iDict)
            {
                #region Model0
                // Product name and SKU are joined with a space, leaving out empty parts. Only when
                // both are empty does the join give "", which falls back to hwBiosMachineModel.
                // For example, "X" and "" give "X".
                row.WriteValue("@Model0", new string[]
                {string.Join(" ", new string[] {getShape("hwsmbiosProductName"), getShape("hwsmbiosSystemSKUNumber")}.
                Where(item => !string.IsNullOrEmpty(item))),
                getShape("hwBiosMachineModel")}.
                Where(name => !string.IsNullOrEmpty(name)).
                FirstOrDefault() ?? "", true);
                #endregion
            }

            #region call TORLENORowDirector_GS_COMPUTER_SYSTEM from the script map
            IDictionary<string, ColliderTransform.ScriptConfig> scriptMap;
            lock (clusterStatus)
            {
                // The map must already be in clusterStatus under this key, or the lookup or cast
                // fails.
                scriptMap = (IDictionary<string, ColliderTransform.ScriptConfig>)clusterStatus["@@@ScriptMap"];
            }

            RowDirector computerSystemDirector;
            lock (scriptMap)
            {
                // The director is resolved through the script map rather than the static field, so
                // whatever is registered under that name runs. If the entry is not a RowDirector,
                // `as` yields null and the call below throws.
                computerSystemDirector = scriptMap["TORLENORowDirector_GS_COMPUTER_SYSTEM"].Value as RowDirector;
            }

            // The architecture check therefore runs after @Model0 has been written.
            return computerSystemDirector(row, box, clusterStatus, sourceStatus, falloutRow);
            #endregion
        };
        #endregion

        #region  XSF - EXE_MASTER
        /// <summary>
        /// Each file@name shape starts a new file. The director first completes pending rows that
        /// have a file name, giving them file ids, and then records whether the new name ends in
        /// .exe. The shapes that follow are skipped or committed according to that flag.
        /// </summary>
        public static ShapeDirector TORLENOShapeDirector_EXE_MASTER
            = (PuzzleBox box, IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow,
            DirectorCommitShape commitShape, DirectorCompleteRow completeRow, bool covariant, string shape, string value) =>
            #region LogMsgHelper
            {
                LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-ShapeDirectorScript-EXE_MASTER", null, -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
                #endregion

                IDictionary<string, string> iDict = falloutRow.ShapeValueMap;
                lock (sourceStatus)
                {
                    // The flag starts false, so shapes that arrive before the first file@name are
                    // skipped.
                    if (!sourceStatus.ContainsKey("@.exe"))
                    {
                        sourceStatus.Add("@.exe", false);
                    }
                }

                if (shape == "file@name")
                {
                    PuzzleBoxRow[] incompletes;
                    lock (box.Incompletes)
                    {
                        // A snapshot is taken so that rows can be removed from box.Incompletes
                        // inside the loop without disturbing the enumeration.
                        incompletes = box.Incompletes.ToArray();
                    }

                    foreach (PuzzleBoxRow incomplete in incompletes)
                    {
                        lock (incomplete.ShapeValueMap)
                        {
                            // Rows with an empty file name are not completed but are still removed
                            // below, so they are dropped.
                            if (!string.IsNullOrEmpty(incomplete.ShapeValueMap["file@name"]))
                            {
                                StringBuilder fileInfoBuilder = new StringBuilder();
                                // All is used with a predicate that always returns true, purely to
                                // visit every file@ and verinfo@value[ entry. The values are
                                // concatenated with no separator, in the dictionary's enumeration
                                // order.
                                incomplete.ShapeValueMap.
                                    Where(item => item.Key.StartsWith("file@") ||
                                                    item.Key.StartsWith("verinfo@value[")).
                                    All(item => { fileInfoBuilder.Append(item.Value); return true; });
                                string fileInfokey = fileInfoBuilder.ToString();

                                IDictionary<string, int> idCounterMap;
                                lock (clusterStatus)
                                {
                                    // The id map lives in clusterStatus, so identical file info
                                    // gets the same id wherever that dictionary is shared.
                                    if (!clusterStatus.ContainsKey("@ProductFileInfo_FileIdMap"))
                                    {
                                        clusterStatus.Add("@ProductFileInfo_FileIdMap", new Dictionary<string, int>());
                                    }

                                    idCounterMap = (IDictionary<string, int>)clusterStatus["@ProductFileInfo_FileIdMap"];
                                }

                                lock (idCounterMap)
                                {
                                    if (!idCounterMap.ContainsKey(fileInfokey))
                                    {
                                        // A new key gets the next number: the first distinct key
                                        // gets 1, the second gets 2, and a repeated key reuses its
                                        // number.
                                        idCounterMap.Add(fileInfokey, idCounterMap.Count + 1);
                                    }

                                    incomplete.WriteValue("@FileId",
                                        idCounterMap[fileInfokey].ToString(), true);
                                }

                                // The merge with the fallout row happens before completion, so the
                                // completed row carries both sets of values.
                                PuzzleBox.CombineWithFallout(incomplete, falloutRow);

                                completeRow(incomplete);
                            }

                            // Every snapshot row is removed, whether or not it was completed.
                            lock (box.Incompletes)
                            {
                                box.Incompletes.Remove(incomplete);
                            }
                        }
                    }

                    lock (sourceStatus)
                    {
                        // The flag decides whether every following shape of this file is committed
                        // or skipped. A null name counts as not .exe. The match ignores case,
                        // so ".EXE" is committed too.
                        sourceStatus["@.exe"] = value != null && value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
                    }
                }

                // A non-.exe file@name is itself skipped here, after the pending rows have been
                // flushed.
                lock (sourceStatus)
                {
                    if (!(bool)sourceStatus["@.exe"])
                    {
                        return ShapeRouting.SkipShape;
                    }
                }

                if (shape == "verinfo@value")
                {
                    lock (iDict)
                    {
                        // The value is also committed under a shape qualified by the fallout row's
                        // verinfo@name. For example, "FileVersion" gives
                        // verinfo@value[@name="FileVersion"], which the "verinfo@value[" prefix
                        // above later collects into the file-info key.
                        commitShape(string.Format("verinfo@value[@name=\"{0}\"]", iDict["verinfo@name"]), value);
                    }
                }

                // Reaching this line means the current file is .exe. The unqualified shape is
                // committed as well, including verinfo@value.
                return ShapeRouting.CommitShape;
            };
        #endregion

        #region XSF - EXE_MASTER
        public static RowDirector TORLENORowDirector_EXE_MASTER
            = (PuzzleBoxRow row, PuzzleBox box,
            IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow) =>
            #region LogMsgHelper
            {
                LogMsgHelper.WriteMsg("SCRIPT-EXECUTES-RowDirectorScript-EXE_MASTER", null,
                    -9, writeLog, clusterStatus, "@LogMsgHelper@WriteMsg@TokenLoged");
                #endregion

                IDictionary<string, string> iDict = row.ShapeValueMap;
                lock (iDict)
                {
                    // An empty or null id returns an empty array, which drops the row. Otherwise
                    // the row is passed through.
                    return string.IsNullOrEmpty(iDict["@FileId"]) ? new PuzzleBoxRow[] { } : new[] { row };
                }
            };
        #endregion
    }
}
