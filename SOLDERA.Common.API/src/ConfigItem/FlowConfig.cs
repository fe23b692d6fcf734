/*
 * Runs a batch of table queries and writes each table's rows to its own CSV file. BatchQuery
 * builds a per-table config session, page context and writer, writes the headers, then asks
 * ScheduleListRoots and ScheduleListDefault to group tables. A SPLIT root groups with its split
 * children and mounted copies; any other table groups with the tables mounted onto it. Each group
 * becomes one action that sends a single request, and the group's tables share a scheduled-state
 * flag in their custom configs. Only the roots pass runs before the defaults pass, so a table
 * claimed by a root group is skipped later, and the actions then run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using torsatra.Common;
using torsatra.Common.DTO;
using torsatra.Common.IO;
using SOLDERALog;
using Newtonsoft.Json;

namespace SOLDERA.Common.API.ConfigItem
{
    /// <summary>
    /// Holds the logger, save-scan settings and alternative-action handlers, and drives the page
    /// loop and the batched, grouped query flow.
    /// </summary>
    public class FlowConfig
    {
        /// <summary>
        /// Signature for the caller-supplied request runner; InvokeQuery hands it the escaped SQL,
        /// the table key, a session config and a callback that writes each page it is given.
        /// </summary>
        public delegate void InvokeExecuteQuery(object client, string command, string key, ConfigBase config, Action<FlatTablePageContext, FlatTablePage> process);

        /// <summary>
        /// Returns the same prefixed APILog instance on every call, built once in the constructor.
        /// </summary>
        private Func<IBDNALog> log { get; set; }

        #region SaveScanFile
        public Double SaveScanFilesInDays { get; set; }
        public string StoreNameSaveScanFiles { get; set; }
        #endregion

        /// <summary>
        /// Starts empty; the constructor creates the list and nothing else in this class reads or
        /// fills it.
        /// </summary>
        public List<Func<string, OAuthClientBase.AlternativeAction>> AltsHandlersByActionPath { get; set; }


        /// <summary>
        /// Calls the given log factory once and wraps the result so every message from this flow
        /// carries the "[QueryFlow] " prefix.
        /// </summary>
        public FlowConfig(AppSettingsSection appSettingsSection, string configPrefix, string configFile, Func<IBDNALog> log)
        {
            //get config for API Log
            APILog log1 = new APILog(log()) { PrintLogName = "[QueryFlow] " };

            this.log = () => log1;

            // Defaults: scan files are kept for 1 day in the store named "SaveScanFiles".
            SaveScanFilesInDays = 1;
            StoreNameSaveScanFiles = "SaveScanFiles";
            AltsHandlersByActionPath = new List<Func<String, OAuthClientBase.AlternativeAction>>();

        }

        
        #region Flow
        public void ExecuteQuery(FlatTablePageContext context, ConfigBase config)
        {
            // Only fills LogProgress when the caller left it null, so a caller-supplied progress
            // handler is kept.
            context.LogProgress = context.LogProgress ?? (msg => log().Info(msg.ProgressMessage));
        }

        /// <summary>
        /// Pages through one table: execute(null) fetches the first page and execute(next) fetches
        /// each following page, until a page has no Next link or the context asks to stop.
        /// </summary>
        public void ExecuteLoopPages(FlatTablePageContext context, ConfigBase config, Func<String, FlatTablePage> execute)
        {
            Action action = () =>
            {
                // A null first page means there is no data, and the lambda returns without calling
                // any read action.
                FlatTablePage nextPage = execute(null);
                if (nextPage == null) return;
                // Page1ReadAction runs once, on the first page only; the loop below then passes
                // that same page to PageNReadAction as well.
                context.Page1ReadAction(nextPage);
                while (nextPage != null)
                {
                    // A false result from PageNReadAction stops paging before the next request is
                    // made.
                    if (!context.PageNReadAction(nextPage)) return;
                    // An empty or null Next ends the loop. For example, with pages whose Next
                    // values are "p2", "p3" and "", execute is called three times.
                    nextPage = String.IsNullOrEmpty(nextPage.Next) ? null : execute(nextPage.Next);
                }
            };

            log().Info(context.GetDisplayName(config, null) + "start requesting.");
            Stopwatch w = new Stopwatch();
            w.Start();
            action();
            w.Stop();
            // The return inside the lambda only leaves the lambda, so CheckTableFinish still gets
            // the elapsed time even when no page came back.
            context.CheckTableFinish(config, w);
        }


        /// <summary>
        /// Writes one CSV per table in outputFolder, named "&lt;tableKey&gt;.csv". Writers and
        /// table configs are disposed in the finally block even when an action throws.
        /// </summary>
        public void BatchQuery(object client, InvokeExecuteQuery query, ConfigBase config, String outputFolder)
        {
            FTFormatter formatter = new FTFormatter();
            formatter.Delimiter = ",";
            // CSV format: comma-delimited fields with double-quote text qualifiers.
            formatter.TextQualifier = "\"";

            // Download Scan File in concurrency
            int maxDegreeOfParallelism = int.Parse(config.SessionConfig.CustomConfigs.EscapeConfig(config.SessionConfig.CustomConfigs["Custom_DownloadScanFiles_MaxDegreeOfParallelism"]));

            // The concurrency comes from the escaped custom config value; int.Parse throws if that
            // value is not a whole number.
            log().Debug("start query(s) with concurrency=[" + maxDegreeOfParallelism + "]");
            //calculate bundle field(s) context
            CalculateFieldFlowCtx calculateBundleCtx = new CalculateFieldFlowCtx();
            //RUN in Parallel
            Dictionary<string, TaskExtractorConfigTable> tables = config.TaskExtractorConfig.Tables.ToDictionary(i => i.TableType, i => i);
            // Each table gets its own session of the batch config, so the per-table keys and
            // scheduled flags written below stay on that table's session.
            Dictionary<string, ConfigBase> configs = config.TablePropertySettings.ToDictionary(i => i.Key, i => (ConfigBase)config.NewSession(i.Value));
            Dictionary<string, FlatTablePageContext> contexts = tables.ToDictionary(i => i.Key, i => new FlatTablePageContext(config, log));
            Dictionary<string, FTWriter> writers = tables.ToDictionary(i => i.Key, i => new FTWriter(Path.Combine(outputFolder, i.Key + ".csv"), formatter));

            // Prepares each table before any query runs: it stores the table key as the query key,
            // sets up the output columns and writes the header row.
            foreach (var key in tables.Keys)
            {
                try
                {
                    configs[key].SessionConfig.CustomConfigs[ConfigBase.CONTEXT_QUERY_QueryKey] = key;

                    contexts[key].SetupOutputVariables(tables[key], configs[key]);
                    writers[key].WriteRow(contexts[key].OutputHeaderSet);
                }
                catch (Exception ex)
                {
                    contexts[key].PrintErrorSource(configs[key], null, key, new Exception("process [page] in errors", ex));
                    // A setup error is logged and rethrown unless the table's drop-data scope is
                    // at least table level, in which case the other tables go on.
                    if (configs[key].RetryHandling.DropDataOnErrorScopeLevel < RetryHandlingConfigNode.SCOPE_Table) throw;
                }
            }
            try
            {
                List<Action> actions = new List<Action>();
                // The roots pass must run to the end before the defaults pass, because each
                // schedule call marks the tables it claims and the later calls skip them.
                foreach (var key in tables.Keys) actions.Add(ScheduleListRoots(client, query, key, calculateBundleCtx, tables, configs, contexts, writers));
                foreach (var key in tables.Keys) actions.Add(ScheduleListDefault(client, query, key, calculateBundleCtx, tables, configs, contexts, writers));
                // A schedule call returns null when its table is already claimed or does not
                // qualify, and those nulls are dropped here.
                var coerced = actions.Where(i => i != null);
                ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism };
                // Parallel.ForEach blocks until every group action has finished or one throws.
                Parallel.ForEach(coerced, options, (i) => i());
            }
            finally
            {
                foreach (var key in tables.Keys)
                {
                    writers[key].Dispose();
                    configs[key].Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one action for a SPLIT root table i and everything hanging off it: the chain of
        /// split tables mounted on its root, the COPY tables mounted from those roots, and every
        /// table mounted transitively from any of them.
        /// </summary>
        private Action ScheduleListRoots(object client, InvokeExecuteQuery query, string i, CalculateFieldFlowCtx bundleCalculateCtx, IDictionary<string, TaskExtractorConfigTable> tables, IDictionary<string, ConfigBase> configs, IDictionary<string, FlatTablePageContext> contexts, IDictionary<string, FTWriter> writers)
        {
            // one Root can have many Dependencies, such as Result[Key]
            string splitKey = "", splitSetting = "";
            Dictionary<string, String> splitRoots = null;
            // Returns null unless i is an unclaimed SPLIT table whose split key is not mounted on
            // another root; splitSetting then holds the full split key.
            if (!FilterScheduleListRoots(i, configs, out splitSetting)) return null;
            // splitKey is the part of the root's split key after the split header, and it names
            // the root that the children mount on.
            splitKey = splitSetting.Substring(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER.Length);
            string[] keysOfSplitGrp = new[] { i };
            // Grows the group to a fixed point, so children of children are included as well.
            keysOfSplitGrp = ConcatKeysOfSplitGrp(configs, keysOfSplitGrp);

            // Maps each group member to its split suffix. Each member needs exactly one matching
            // key here; with none, Substring is called on null.
            splitRoots = keysOfSplitGrp.ToDictionary(ii => ii, ii =>
            {
                ParameterTable splitTablesConfig = configs[ii].SessionConfig.CustomConfigs;
                String rootSetting = splitTablesConfig.Keys.Where(iii => iii.StartsWith(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER, StringComparison.OrdinalIgnoreCase) && iii.EndsWith("]")).SingleOrDefault();
                return rootSetting.Substring(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER.Length);
            });

            // Adds COPY tables whose copy-header MountFromROOT value matches, ignoring case, the
            // suffix of some group member.
            string[] keysOfSplitTables = keysOfSplitGrp.SelectMany(ii => configs
                .Where(iii => FilterKeysOfSplitGrp(ii, iii, splitRoots))
                .Select(iii => iii.Key)).ToArray();
            // Adds tables whose copy-header MountFromTABLE names a group member or split table,
            // then closes the set transitively below.
            string[] keysOfMountTable = keysOfSplitGrp
                .Concat(keysOfSplitTables)
                .SelectMany(ii => configs.Where(iii => FilterKeysOfMountTable(ii, iii)).Select(iii => iii.Key)).ToArray();

            keysOfMountTable = ConcatKeysOfMountTable(configs, keysOfMountTable);
            string[] keys = keysOfSplitGrp
                .Concat(keysOfSplitTables)
                .Concat(keysOfMountTable).Distinct().ToArray();
            if (keys.Length == 0) return null;
            // All group keys are marked as scheduled now, at build time, so later schedule calls
            // return null for them.
            foreach (var key in keys) configs[key].SessionConfig.CustomConfigs[ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState] = ConfigBase.CONTEXT_TRUE;
            return () =>
            {
                // The action runs on a fresh session of the root's config, disposed when the
                // request ends, so the serialized context below does not stay on the shared
                // config.
                using (var executionConfig = (ConfigBase)configs[i].NewSession())
                {
                    // get mapping from general split column ${Result[Key]} to general split global 
                    //   => .(R_ListRepeatBySplitTable_KeyChain<PATH<{})

                    ParameterTable executionConfigCustomConfigs = executionConfig.SessionConfig.CustomConfigs;
                    // Serializes a map from each member's split suffix to a copy of that member's
                    // custom configs. Two members with the same suffix would make ToDictionary
                    // throw.
                    executionConfigCustomConfigs[ConfigBase.CONTEXT_TABLE_READER_ListRepeatBySplitTable_SerializedCtx] = JsonConvert.SerializeObject(
                        splitRoots.ToDictionary(ii => ii.Value, ii =>
                        {
                            ParameterTable splitTablesConfig = configs[ii.Key].SessionConfig.CustomConfigs;
                            // These writes go to the shared per-table configs, not the session,
                            // and they happen when the action runs.
                            splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + ii.Value + ConfigBase.CONTEXT_TABLE_READER_PATH_OptionQueryKey] = ii.Key;
                            // Only the root's own entry is marked as mounted from root with its
                            // own key.
                            if (ii.Value == splitKey) splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + ii.Value + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT] = splitKey;
                            return splitTablesConfig.ToDictionary(iii => iii.Key, iii => iii.Value);
                        }));

                    // One request for the root serves every key in the group.
                    InvokeQuery(client, query, i, executionConfig, bundleCalculateCtx, tables, configs, contexts, writers, keys);
                }
            };
        }

        /// <summary>
        /// True when table iii is a COPY mount whose MountFromTABLE names table ii, ignoring case.
        /// </summary>
        private static Boolean FilterKeysOfMountTable(string ii, KeyValuePair<string, ConfigBase> iii)
        {
            ParameterTable splitTablesConfig = iii.Value.SessionConfig.CustomConfigs;
            if (!splitTablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE)) return false;
            string mount = splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE];
            if (!mount.Equals(ii, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>
        /// True when iii is a COPY table whose MountFromROOT value equals, ignoring case, the split
        /// suffix of group member ii.
        /// </summary>
        private static Boolean FilterKeysOfSplitGrp(string ii, KeyValuePair<string, ConfigBase> iii, Dictionary<string, string> splitRoots)
        {
            ParameterTable splitTablesConfig = iii.Value.SessionConfig.CustomConfigs;
            if (!splitTablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFrom)) return false;
            if (splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFrom].ToUpper() != ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCOPY) return false;
            if (!splitTablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT)) return false;
            string mount = splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT];
            if (!mount.Equals(splitRoots[ii], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>
        /// Chooses the tables that start a split group. Each failing check sets splitSetting to
        /// null and returns false.
        /// </summary>
        private static Boolean FilterScheduleListRoots(string i, IDictionary<string, ConfigBase> configs, out string splitSetting)
        {
            ParameterTable tablesConfig = configs[i].SessionConfig.CustomConfigs;
            if (tablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState) && tablesConfig[ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState] == ConfigBase.CONTEXT_TRUE)
            {
                splitSetting = null;
                return false;
            }
            if (!tablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFrom))
            {
                splitSetting = null;
                return false;
            }
            // The repeat mode is compared in upper case, so the configured value matches whatever
            // its case.
            if (tablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFrom].ToUpper() != ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSPLIT)
            {
                splitSetting = null;
                return false;
            }
            // Result[Key]
            splitSetting = tablesConfig.Keys.Where(ii => ii.StartsWith(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER, StringComparison.OrdinalIgnoreCase) && ii.EndsWith("]")).SingleOrDefault();
            if (String.IsNullOrEmpty(splitSetting))
            {
                splitSetting = null;
                return false;
            }

            // A table whose split key carries MountFromROOT is a child in another root's group,
            // and it is reached from that root instead.
            if (tablesConfig.ContainsKey(splitSetting + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT))
            {
                // filter out Tables <- Child Tables
                splitSetting = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one action for a table that is not claimed and not itself mounted on another
        /// table, covering the table and everything mounted on it transitively.
        /// </summary>
        private Action ScheduleListDefault(object client, InvokeExecuteQuery query, string i, CalculateFieldFlowCtx bundleCalculateCtx, IDictionary<string, TaskExtractorConfigTable> tables, IDictionary<string, ConfigBase> configs, IDictionary<string, FlatTablePageContext> contexts, IDictionary<string, FTWriter> writers)
        {
            ParameterTable tablesConfig = configs[i].SessionConfig.CustomConfigs;
            if (tablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState) && tablesConfig[ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState] == ConfigBase.CONTEXT_TRUE) return null;

            // Tables mounted on a parent are skipped here, because the parent's action writes
            // their rows.
            if (tablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE)) return null;

            string[] keysOfMountTable = new[] { i };
            // mount
            string[] keysSubTrees = configs
                 .Where(ii =>
                 {
                     ParameterTable ctx = ii.Value.SessionConfig.CustomConfigs;
                     if (!ctx.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE)) return false;
                     return (ctx[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE]).Equals(i, StringComparison.OrdinalIgnoreCase);
                 })
                .Select(ii => ii.Key).ToArray();
            // The table itself comes first, followed by its direct mounts, and
            // ConcatKeysOfMountTable then adds the deeper levels.
            keysOfMountTable = keysOfMountTable.Concat(keysSubTrees).ToArray();
            keysOfMountTable = ConcatKeysOfMountTable(configs, keysOfMountTable);
            string[] keys = keysOfMountTable.Distinct().ToArray();
            // The marking happens before the empty check, which cannot fail since keys always
            // contains i.
            foreach (var key in keys) configs[key].SessionConfig.CustomConfigs[ConfigBase.CONTEXT_TABLE_READER_TableRequestScheduledState] = ConfigBase.CONTEXT_TRUE;
            if (keys.Length == 0) return null;
            return () =>
            {
                using (var executionConfig = (ConfigBase)configs[i].NewSession())
                {
                    InvokeQuery(client, query, i, executionConfig, bundleCalculateCtx, tables, configs, contexts, writers, keys);
                }
            };
        }

        /// <summary>
        /// Sends table i's SQL once and fans each returned page out to every table in keys, each
        /// with its own context, config and writer.
        /// </summary>
        private void InvokeQuery(object client, InvokeExecuteQuery query, string i, ConfigBase executionConfig, CalculateFieldFlowCtx bundleCalculateCtx, IDictionary<string, TaskExtractorConfigTable> tables, IDictionary<string, ConfigBase> configs, IDictionary<string, FlatTablePageContext> contexts, IDictionary<string, FTWriter> writers, string[] keys)
        {
            // A fresh ParameterTable with default key format is used only to escape the SQL text.
            ParameterTable t = new ParameterTable(log, ParameterTable.FormatKeyDefault);
            String command = t.Escape(tables[i].SQL);
            log().Debug("command for [" + i + "] is ready. \r\n" + command);
            query(client, command, i, executionConfig, (executionPageCtx, page) =>
            {
                // Pages are processed for the keys in array order, so the root table i is written
                // before its dependents.
                foreach (var key in keys) ProcessPageOutput(executionPageCtx, contexts[key], executionConfig, configs[key], page, bundleCalculateCtx, writers[key], key);
            });
        }

        /// <summary>
        /// Fixed-point closure: each pass adds configs whose split key has a MountFromROOT equal to
        /// the split suffix of a current member, until a pass adds nothing.
        /// </summary>
        private static string[] ConcatKeysOfSplitGrp(IDictionary<string, ConfigBase> configs, string[] keysOfSplitGrp)
        {
            int cachedLength = 0;
            // Example: {A} has length 1, which is greater than 0, so a pass runs; if B mounts on
            // A's suffix the set becomes {A,B}, another pass adds nothing, and 2 is not greater
            // than 2, so the loop stops.
            while (keysOfSplitGrp.Length > cachedLength)// when add new element to collection
            {
                cachedLength = keysOfSplitGrp.Length;

                // Members without a split key map to "", so they do not match any real mount
                // value.
                Dictionary<String, String> splitSettings = keysOfSplitGrp.ToDictionary(ii => ii, ii =>
                {
                    ParameterTable splitTablesConfig = configs[ii].SessionConfig.CustomConfigs;
                    String splitSetting = splitTablesConfig.Keys.Where(iii => iii.StartsWith(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER, StringComparison.OrdinalIgnoreCase) && iii.EndsWith("]")).SingleOrDefault();
                    if (String.IsNullOrEmpty(splitSetting)) return "";
                    return splitSetting.Substring(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER.Length);
                });

                // Distinct keeps keys unique, so the ToDictionary in the next pass cannot hit
                // duplicates and the loop ends once no new keys appear.
                keysOfSplitGrp = keysOfSplitGrp.Concat(configs
                 .Where(splitTableCfg =>
                 {
                     ParameterTable splitTableCtx = splitTableCfg.Value.SessionConfig.CustomConfigs;
                     String splitSetting = splitTableCtx.Keys.Where(iii => iii.StartsWith(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER, StringComparison.OrdinalIgnoreCase) && iii.EndsWith("]")).SingleOrDefault();
                     if (String.IsNullOrEmpty(splitSetting)) return false;
                     if (!splitTableCtx.ContainsKey(splitSetting + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT)) return false;
                     string mount = splitTableCtx[splitSetting + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT];
                     return keysOfSplitGrp.Any(ii => mount.Equals(splitSettings[ii], StringComparison.OrdinalIgnoreCase));
                 }).Select(ii => ii.Key)).Distinct().ToArray();
            }
            return keysOfSplitGrp;
        }

        /// <summary>
        /// Same fixed-point closure over MountFromTABLE links: it adds every table whose mount
        /// value names a table already in the set, ignoring case.
        /// </summary>
        private static string[] ConcatKeysOfMountTable(IDictionary<string, ConfigBase> configs, string[] keysOfMountTable)
        {
            int cachedLength = 0;
            while (keysOfMountTable.Length > cachedLength)
            {
                cachedLength = keysOfMountTable.Length;
                // Identity map; a mount value is compared directly with the member table keys.
                Dictionary<String, String> tableSettings = keysOfMountTable.ToDictionary(ii => ii, ii => ii);

                keysOfMountTable = keysOfMountTable.Concat(configs.Where(iii =>
                {
                    ParameterTable splitTablesConfig = iii.Value.SessionConfig.CustomConfigs;
                    if (!splitTablesConfig.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE)) return false;
                    string mount = splitTablesConfig[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE];
                    if (!keysOfMountTable.Any(ii => mount.Equals(tableSettings[ii], StringComparison.OrdinalIgnoreCase))) return false;
                    return true;
                })
                .Select(ii => ii.Key)).Distinct().ToArray();
            }
            return keysOfMountTable;
        }

        /// <summary>
        /// Writes one page into one output table using that table's calculated-field rules.
        /// </summary>
        private void ProcessPageOutput(FlatTablePageContext executionPageCtx, FlatTablePageContext splitTableCtx, ConfigBase bundleConfig, ConfigBase config, FlatTablePage page, CalculateFieldFlowCtx bundleCalculateCtx, FTWriter writer, string queryKey)
        {
            // Scopes from the shared bundle calculation context are handed to this table's context
            // before its rows are calculated.
            bundleCalculateCtx.TransferScopes(splitTableCtx.CalculateFieldFlowCtx);
            try
            {
                // Rows are written as they are enumerated, so after a failure the earlier rows of
                // this page stay in the file and the rest of the page is skipped for this table.
                foreach (var r in executionPageCtx.EnumCalculatedRows(page, splitTableCtx, config, queryKey)) writer.WriteRow(r.ToArray());
            }
            catch (Exception ex)
            {
                executionPageCtx.PrintErrorSource(bundleConfig, null, page.ToString(), new Exception("process [page] in errors", ex));
                // The error is rethrown unless this table's drop-data scope is at least table
                // level; rethrowing stops the other keys' output for this page.
                if (config.RetryHandling.DropDataOnErrorScopeLevel < RetryHandlingConfigNode.SCOPE_Table) throw;
            }
        }
        #endregion
    }
}
