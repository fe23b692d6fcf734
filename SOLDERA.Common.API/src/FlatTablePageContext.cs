/*
 * Tracks the reading of paged flat-table responses and turns each page's rows into output rows in
 * the configured column order. Per split key it keeps counters of rows read, rows reported by the
 * response, the stop limit and timing. SetupOutputVariables must run first, because it builds the
 * header rename map, the field calculator and the output header list that EnumCalculatedRows
 * reads. CheckParseResponse registers a page's split keys through TransferSplitTableContext and
 * updates the counters, EnumCalculatedRows yields the calculated rows, and CheckTableFinish
 * compares each key's totals. Errors follow RetryHandling.DropDataOnErrorScopeLevel: below the
 * scope of the failing value, row or page they are rethrown, otherwise the item is dropped and
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SOLDERALog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using torsatra.Common.DTO;
using SOLDERA.Common.API.ConfigItem;

namespace SOLDERA.Common.API
{
    public class FlatTablePageContext
    {
        /// <summary>
        /// Receives progress messages; the constructor sets it to write the message text at Debug
        /// level, and EnumCalculatedRows and CheckSplitFullTableFinish call it.
        /// </summary>
        public Action<ProgressMsg> LogProgress
        {
            get; set;
        }

        public Action<FlatTablePage> Page1ReadAction
        {
            get; set;
        }

        public Func<FlatTablePage, bool> PageNReadAction
        {
            get; set;
        }

        /// <summary>
        /// Output column names in file order, filled by SetupOutputVariables; EnumCalculatedRows
        /// upper-cases them and emits values in this order.
        /// </summary>
        public string[] OutputHeaderSet
        {
            get; set;
        }

        public CalculateFieldFlowCtx CalculateFieldFlowCtx
        {
            get; set;
        }

        /// <summary>
        /// Upper-cased source header to its upper-cased output names; it stays null until
        /// SetupOutputVariables runs. Keys containing "]://" also name columns pulled from another
        /// split page.
        /// </summary>
        private Dictionary<string, List<string>> headerRenameMap;

        /// <summary>
        /// Counts pages across all split keys together, so one page with three split pages advances
        /// it by three.
        /// </summary>
        private int currentProcessPageIndex = 0;

        /// <summary>
        /// Time of the last progress report, used to throttle reports in EnumCalculatedRows.
        /// </summary>
        private DateTime lastTimeLogProgress = DateTime.Now;

        /// <summary>
        /// Per-key counters, created together by TransferSplitTableContext or copied by
        /// ResolveSplitKey, so lookups by a registered key find an entry.
        /// </summary>
        private Dictionary<string, long> totalRowsReadGroups = new Dictionary<string, long>();

        /// <summary>
        /// Row count reported by the latest page for each key; it is overwritten, not summed.
        /// </summary>
        private Dictionary<string, long> totalRowsResponsedGroups = new Dictionary<string, long>();

        /// <summary>
        /// Row index at which reading stops for each key, or null for no limit.
        /// </summary>
        private Dictionary<string, long?> stopRowGroups = new Dictionary<string, long?>();

        /// <summary>
        /// Display name for each split key, used in log prefixes.
        /// </summary>
        private Dictionary<string, string> queryKeyGroups = new Dictionary<string, string>();

        private Dictionary<string, TimeSpan> pageRespPlusParseTimeGroups = new Dictionary<string, TimeSpan>();

        /// <summary>
        /// Reflected private JToken members holding a token's line number and position. Both stay
        /// null unless the constructor was given a non-empty source, and the JToken error overload
        /// then prints the whole token instead.
        /// </summary>
        private FieldInfo _lineNumberFieldNewtonsoft;

        private FieldInfo _linePositionFieldNewtonsoft;

        /// <summary>
        /// Response text split into non-empty lines, used only to show the area around a parse
        /// error.
        /// </summary>
        private string[] sourceLines = new string[0];

        /// <summary>
        /// Line numbers and positions already shown for a JsonReaderException, so the same place is
        /// printed once.
        /// </summary>
        private List<int> printedSourceLineNumbers = new List<int>();

        private List<int> printedSourcePositions = new List<int>();

        /// <summary>
        /// Default print settings, each replaceable by a Custom_SourcePrint_* entry in the
        /// session's custom configs.
        /// </summary>
        private int analyzeSourceSize = 100000;

        private int printSourceSectionSize = 500;

        private int printSourceSectionLines = 5;

        private int printSourceLinePosWidth = 7;

        private Func<SOLDERALog.IBDNALog> log;

        /// <summary>
        /// Runs the logging constructor first, then keeps the response text for error printing and
        /// reads the print settings.
        /// </summary>
        public FlatTablePageContext(ConfigBase config, string source, Func<SOLDERALog.IBDNALog> log) : this(config, log)
        {
            if(!string.IsNullOrEmpty(source))
            {
                // Truncation uses the field's value at this point, its initial 100000, because the
                // config overrides are read further down. Splitting on either \r or \n with empty
                // entries removed turns \r\n into one break and drops blank lines.
                this.sourceLines = (source.Length > this.analyzeSourceSize ? source.Substring(0, this.analyzeSourceSize) : source).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                try
                {
                    // GetField returns null rather than throwing when the member is absent;
                    // PrintErrorSource(JToken) checks both for null before use.
                    this._lineNumberFieldNewtonsoft = typeof(JToken).GetField("_lineNumber", BindingFlags.NonPublic | BindingFlags.Instance);
                    this._linePositionFieldNewtonsoft = typeof(JToken).GetField("_linePosition", BindingFlags.NonPublic | BindingFlags.Instance);
                }
                catch(Exception ex)
                {
                    log().Warn("internal Newtonsoft FieldInfo is not found, printing json source in parse errors is turned off.", ex);
                }
            }

            ParameterTable settings = config.SessionConfig.CustomConfigs;
            // int.Parse throws on a value that is not a whole number, so a malformed setting fails
            // construction.
            if(settings.ContainsKey("Custom_SourcePrint_AnalyzeSourceSize"))
            {
                this.analyzeSourceSize = int.Parse(settings["Custom_SourcePrint_AnalyzeSourceSize"]);
            }
            if(settings.ContainsKey("Custom_SourcePrint_PrintSourceSectionSize"))
            {
                this.printSourceSectionSize = int.Parse(settings["Custom_SourcePrint_PrintSourceSectionSize"]);
            }
            if(settings.ContainsKey("Custom_SourcePrint_PrintSourceSectionLines"))
            {
                this.printSourceSectionLines = int.Parse(settings["Custom_SourcePrint_PrintSourceSectionLines"]);
            }
            if(settings.ContainsKey("Custom_SourcePrint_PrintSourceLinePosWidth"))
            {
                this.printSourceLinePosWidth = int.Parse(settings["Custom_SourcePrint_PrintSourceLinePosWidth"]);
            }
        }

        /// <summary>
        /// Wraps the given logger once, so every log() call returns the same wrapper with the
        /// "[RowContext] " prefix.
        /// </summary>
        public FlatTablePageContext(ConfigBase config, Func<SOLDERALog.IBDNALog> log)
        {
            {
                var _log = new APILog(log()) { PrintLogName = "[RowContext] " };
                this.log = () => _log;
            }

            // This lambda uses the constructor's log parameter, not the wrapped field, so progress
            // messages go to the unwrapped logger at Debug level.
            this.LogProgress = msg => log().Debug(msg.ProgressMessage);
        }

        /// <summary>
        /// Returns the page's split context, or a new one when the page or its extension is null.
        /// An empty context gets the page itself under queryKey, falling back to the configured
        /// query key, plus its stop row from config. Each key in SplitPages then gets zeroed
        /// counters if it has none, so calling this again keeps counts already gathered. Example: a
        /// plain page with queryKey "Q" yields SplitPages {Q: page} with counters for Q at 0.
        /// </summary>
        private FlatTableSplitPageCtx TransferSplitTableContext(ConfigBase config, FlatTablePage page, string queryKey)
        {
            var settings = config.SessionConfig.CustomConfigs;
            var splitCtx = page == null ? null : page.SplitPageCtxExtension;
            splitCtx = splitCtx ?? new FlatTableSplitPageCtx();

            if(splitCtx.SplitPages.Count() == 0)
            {
                if(string.IsNullOrEmpty(queryKey))
                {
                     queryKey = settings[ConfigBase.CONTEXT_QUERY_QueryKey];
                }

                splitCtx.SplitPages.Add(queryKey, page);
                splitCtx.QueryKeys.Add(queryKey, queryKey);

                long? stopAtRowIndex = null;
                if(settings.ContainsKey(ConfigBase.CONTEXT_QUERY_StopReadAtRowIndex))
                {
                    stopAtRowIndex = long.Parse(settings[ConfigBase.CONTEXT_QUERY_StopReadAtRowIndex]);
                }

                // Set on each call that takes this branch, so the config value replaces any
                // earlier limit for the key.
                this.stopRowGroups[queryKey] = stopAtRowIndex;
            }

            foreach(var key in splitCtx.SplitPages.Keys)
            {
                if(!this.queryKeyGroups.ContainsKey(key))
                {
                    this.queryKeyGroups[key] = splitCtx.QueryKeys.ContainsKey(key) ? splitCtx.QueryKeys[key] : key;
                }
                if(!this.stopRowGroups.ContainsKey(key))
                {
                    this.stopRowGroups[key] = null;
                }
                if(!this.totalRowsReadGroups.ContainsKey(key))
                {
                    this.totalRowsReadGroups[key] = 0;
                }
                if(!this.totalRowsResponsedGroups.ContainsKey(key))
                {
                     this.totalRowsResponsedGroups[key] = 0;
                }
                if(!this.pageRespPlusParseTimeGroups.ContainsKey(key))
                {
                    this.pageRespPlusParseTimeGroups[key] = TimeSpan.Zero;
                }
            }

            return splitCtx;
        }

        /// <summary>
        /// Runs the per-key checks for every page in the split context, each with the same
        /// stopwatch.
        /// </summary>
        public void CheckParseResponse(FlatTablePage page, ConfigBase config, Stopwatch sw)
        {
            var splitCtx = this.TransferSplitTableContext(config, page, null);
            foreach(var splitKey in splitCtx.SplitPages.Keys)
            {
                this.CheckParseResponseSplitTable(splitCtx.SplitPages[splitKey],config, splitKey, sw);
            }
        }

        /// <summary>
        /// Validates one split page and adds its rows to that key's counters; clearing Next here
        /// marks the page as the last once the stop row is reached.
        /// </summary>
        private void CheckParseResponseSplitTable(FlatTablePage page, ConfigBase config, string splitKey, Stopwatch sw)
        {
            var retryHandling = config.RetryHandling;

            if(page.Headers == null || page.Headers.Length == 0)
            {
                // Rows without headers cannot be matched to columns. On a page without Next this
                // always throws. Otherwise it throws when the drop level is below Page, and at
                // Page or above the rows are discarded and reading goes on.
                if(page.Rows != null && page.Rows.Length>0)
                {
                    var ex = new Exception($"rows will not read as not matches with [Headers], as Headers is empty.");
                    if(string.IsNullOrEmpty(page.Next))
                    {
                        throw ex;
                    }
                    this.PrintErrorSource(config, splitKey, page.Headers == null ? "" : page.Headers.ToString() , new Exception("unexpected [Headers] detected"));
                    if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Page)
                    {
                        throw ex;
                    }
                    this.log().Warn($"rows will not read as not matches with [Headers], as Headers is empty. reset all rows. continue reading next page.");
                    page.Rows = new string[0][];
                }
            }

            {
                var displayName = $"[{this.queryKeyGroups[splitKey]}] ";

                // Shared across split keys; it is only used in log lines.
                this.currentProcessPageIndex += 1;

                var rowPageCount = page.Rows.Length;
                var rowReadCount = this.totalRowsReadGroups[splitKey];
                rowReadCount += rowPageCount;
                this.totalRowsReadGroups[splitKey] = rowReadCount;

                var rowResponsed = this.totalRowsResponsedGroups[splitKey];
                // The page's Count replaces the stored value, so it is taken as the total the
                // response reports, not a per-page amount.
                rowResponsed = page.Count;
                this.totalRowsResponsedGroups[splitKey] = rowResponsed;

                // Stores the stopwatch reading as-is; EnumCalculatedRows later adds its own row
                // timing to it for the combined log line.
                this.pageRespPlusParseTimeGroups[splitKey] = sw.Elapsed;

                var stopAtRowIndex = this.stopRowGroups[splitKey];
                // Example: a stop row of 250 with 100-row pages reaches 300 on the third page, so
                // Next is cleared there.
                if(stopAtRowIndex != null && rowReadCount >= stopAtRowIndex)
                {
                    page.Next = null;
                }

                // Logged as rows in page/total read/target/reported, where target is the stop row
                // if one is set.
                this.log().Debug($"{displayName}[page]={this.currentProcessPageIndex} [row]={rowPageCount}/{rowReadCount}/{(stopAtRowIndex == null ? rowResponsed : stopAtRowIndex)}/{rowResponsed} was read, Elapsed={sw.Elapsed}");
            }
        }

        /// <summary>
        /// An iterator: nothing here, including the counter setup, runs until the result is
        /// enumerated, and the summary logs run only when enumeration reaches the end. The rename
        /// map, output headers and calculator come from splitTableCtx (this when null), while
        /// counters and the error count stay on this instance.
        /// </summary>
        public IEnumerable<string[]> EnumCalculatedRows(FlatTablePage page, FlatTablePageContext splitTableCtx, ConfigBase config, string queryKey)
        {
            splitTableCtx  = splitTableCtx ?? this;
            // Registers counters for queryKey so the lookups after the loop find them.
            this.TransferSplitTableContext(config, page, queryKey);

            var retryHandling = config.RetryHandling;
            var displayName = $"[{queryKey}] ";

            var rowHeaders = page.Headers;
            var headersSplitCxtRefs = new Dictionary<string, List<string>>();
            var headerDetailsSplitCxtRefs = new Dictionary<string, Tuple<string, string>>();
            var queryKeyFromPages = "";
            var splitCtx = page.SplitPageCtxExtension;
            // With a split extension the rows come from the split page chosen by ResolveSplitKey,
            // and page is replaced by it. The headers become that page's own headers followed by
            // the cross-page reference headers.
            if(page.SplitPageCtxExtension != null)
            {
                //for split rows.
                ResolveSplitPageHeaders(
                    page, splitTableCtx, config, queryKey,
                    out headersSplitCxtRefs, out headerDetailsSplitCxtRefs, out queryKeyFromPages,
                    splitCtx, out page, out List<string> splitPageHeaders);
                rowHeaders = splitPageHeaders.ToArray();
            }

            // Counters and logs use the outer split key when one was resolved, else queryKey.
            var splitKey = queryKeyFromPages;
            if(string.IsNullOrEmpty(splitKey)) {
                splitKey = queryKey;
            }

            // Upper-cased to match the upper-cased keys the row maps carry.
            var outputHeaderSet = splitTableCtx.OutputHeaderSet.Select(i => i.ToUpper()).ToArray();

            var rowTimer = new Stopwatch();
            rowTimer.Start();
            foreach(var rowColumnValueMap in ResolveResolveSplitRows(page, splitTableCtx, config, retryHandling, rowHeaders, headersSplitCxtRefs, headerDetailsSplitCxtRefs, queryKeyFromPages, splitCtx, splitKey))
            {
                List<string> csvRow = null;
                try
                {
                    //original row may have more or less columns in fields config
                    string[] collectedRowHeaders =
                        outputHeaderSet
                        .Concat(rowColumnValueMap.Keys)
                        .Distinct()
                        .ToArray();

                    // Output headers come first and Distinct removes repeats, so ToDictionary sees
                    // each name once; names missing from the row are passed as empty strings. A
                    // null result from CalculateRow drops the row.
                    var contextRow =
                        splitTableCtx.CalculateFieldFlowCtx.CalculateRow(
                            collectedRowHeaders.ToDictionary(
                                i => i,
                                i => rowColumnValueMap.ContainsKey(i) ? rowColumnValueMap[i] : ""
                            ),
                            config, this, splitKey
                        );

                    if(contextRow == null)
                    {
                        continue;
                    }

                    // Values are taken in output header order, giving one CSV row per source row.
                    csvRow = outputHeaderSet.Select(i => contextRow[i]).ToList();
                }
                catch(Exception ex)
                {
                    // A failing row is logged; below the Row drop level it is rethrown, otherwise
                    // csvRow stays null and the row is skipped. Errors while building the row map
                    // arise in the foreach enumeration outside this try, so any rethrown by
                    // ResolveResolveSplitRows leave this method directly.
                    this.PrintErrorSource(config, splitKey, "", new Exception("process [row] in errors", ex));
                    if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Row)
                    {
                        throw;
                    }
                }

                if(csvRow == null)
                {
                    continue;
                }

                yield return csvRow.ToArray();
            }
            rowTimer.Stop();

            // page.Rows here is the split page's when page was replaced above.
            var pageRows = page.Rows.Length;
            var rowReadCount = this.totalRowsReadGroups[splitKey];
            var rowResponsed = this.totalRowsResponsedGroups[splitKey];
            var pageRecTimSpan = this.pageRespPlusParseTimeGroups[splitKey];
            this.log().Debug($"{displayName}[page]={this.currentProcessPageIndex} [row]={pageRows}/{rowReadCount}/{rowResponsed} was [post processed], Elapsed={rowTimer.Elapsed}");

            // The combined time adds the stored read-and-parse time to this page's row processing
            // time.
            this.log().Info($"{displayName}[page]={this.currentProcessPageIndex} [row]={pageRows}/{rowReadCount}/{rowResponsed} was [read processed], Elapsed={pageRecTimSpan + rowTimer.Elapsed}");

            // Progress is reported at most once per RetryHandling.CheckTimeSpan, measured from the
            // last report.
            if(DateTime.Now - this.lastTimeLogProgress >= retryHandling.CheckTimeSpan)
            {
                this.lastTimeLogProgress = DateTime.Now;

                this.LogProgress(new ProgressMsg{
                    LoggerLevel="[PageContext]",
                    ProgressMessage = $"{displayName}{rowReadCount}/{rowResponsed}rows was [read processed]"
                });
            }
        }

        /// <summary>
        /// Builds a lazy sequence of header-to-value maps, one per source row. Values come by
        /// column index; an index past the row's own values belongs to a reference header and is
        /// looked up in another split page. Keys are then renamed through headerRenameMap, and one
        /// source header may give several output names. Nothing runs until the caller enumerates.
        /// </summary>
        IEnumerable<Dictionary<string, string>> ResolveResolveSplitRows(
            FlatTablePage page, FlatTablePageContext splitTableCtx, ConfigBase config, RetryHandling retryHandling, string[] rowHeaders,
            Dictionary<string, List<string>> headersSplitCxtRefs, Dictionary<string, Tuple<string, string>> headerDetailsSplitCxtRefs, string queryKeyFromPages, FlatTableSplitPageCtx splitCtx, string ctxKey)
        {
            var rows = page.Rows.Select((rowValues, rowIndex) => {
                try
                {
                //original column may not exists in rowValues.
                return rowHeaders
                .Select((i, headerIndex) => headerIndex)
                .ToDictionary(
                    headerIndex => rowHeaders[headerIndex].ToUpper(),
                    headerIndex =>
                    {
                        // Split page headers come first in rowHeaders and reference headers after
                        // them, so an index at or past the row's own values is taken as a
                        // reference header.
                        if(headerIndex < rowValues.Length)
                        {
                            return rowValues[headerIndex];
                        }
                        else
                        {
                            try
                            {
                                // Example: header "[ITEMS]://PRICE" gives page "[ITEMS]" and
                                // column "PRICE"; RowRefIndexer maps this row's index to the
                                // matching row of [ITEMS], and PRICE's position in that page's
                                // headers picks the value.
                                var headerDetail = headerDetailsSplitCxtRefs[rowHeaders[headerIndex]];
                                var splitRefPage = headerDetail.Item1;
                                var splitRefPageCol = headerDetail.Item2;
                                var splitRefPageRowIndex = splitCtx.RowRefIndexer[queryKeyFromPages][splitRefPage][rowIndex];
                                var splitRefPageRow = splitCtx.SplitPages[splitRefPage].Rows[splitRefPageRowIndex];
                                var splitRefPageRowVal = splitRefPageRow[headersSplitCxtRefs[splitRefPage].IndexOf(splitRefPageCol)];
                                return splitRefPageRowVal;
                            }
                            catch(Exception ex)
                            {
                                // Below the Value drop level the error is rethrown, and the row
                                // handler below then treats it as a row error; otherwise the value
                                // becomes empty.
                                this.PrintErrorSource(config, ctxKey, "" , new Exception("process [value] in errors", ex));
                                if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Value)
                                {
                                    throw;
                                }
                                return "";
                            }
                        }

                        }
                    )
                .SelectMany(field =>
                {
                    {
                        //print changed for config fieldname
                        return (splitTableCtx.headerRenameMap.ContainsKey(field.Key) ? splitTableCtx.headerRenameMap[field.Key]
                        : new List<string> { field.Key })
                            .Select(extHeaderIndex => new Tuple<string,string>(extHeaderIndex,field.Value));
                        }
                })
                .ToDictionary(extField => extField.Item1, extField => extField.Item2);
                }
                catch(Exception ex)
                {
                    // Duplicate keys after upper-casing or renaming, or a rethrown value error,
                    // land here. Below the Row drop level it is rethrown; otherwise the row
                    // becomes null and the Where filter removes it.
                    this.PrintErrorSource(config, ctxKey, "", new Exception("process [row] in errors", ex));
                    if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Row)
                    {
                        throw;
                    }
                    return null;
                }
            }).Where(row => row != null);

            return rows;
        }

        /// <summary>
        /// Chooses the split page for queryKey and builds the header lists needed to resolve
        /// reference columns. Reference headers are rename map keys containing "]://". Those
        /// starting with "[" are split into page name and column, and each referenced page's
        /// headers are listed so a column's position can be found. splitPageHeaders is the chosen
        /// page's headers followed by all reference headers.
        /// </summary>
        private void ResolveSplitPageHeaders(
            FlatTablePage page, FlatTablePageContext splitTableCtx, ConfigBase config, string queryKey,
            out Dictionary<string, List<string>> headersSplitCxtRefs, out Dictionary<string, Tuple<string, string>> headerDetailsSplitCxtRefs, out string queryKeyFromPages,
            FlatTableSplitPageCtx splitCtx, out FlatTablePage splitPage, out List<string> splitPageHeaders)
        {
            queryKeyFromPages = this.ResolveSplitKey(page, config, queryKey);
            splitPage = page.SplitPageCtxExtension.SplitPages[queryKeyFromPages];

            //ext headers were defined and setup into row headers
            string[] headersExt = splitTableCtx.headerRenameMap.Keys.Where(i => i.Contains("]://")).ToArray();
            // The page name keeps the text up to and including "]", brackets included, and the
            // column is everything after "]://".
            headerDetailsSplitCxtRefs = headersExt
                .Where(i => i.StartsWith("["))
            .ToDictionary(i => i, i => new Tuple<string, string>(i.Substring(0, i.IndexOf("]://") + "]".Length)
            , i.Substring(i.IndexOf("]://") + "]://".Length)
            ));

            //map each split page to its headers.
            headersSplitCxtRefs =
            headerDetailsSplitCxtRefs.GroupBy(i => i.Value.Item1).ToDictionary(g => g.Key, g => splitCtx.SplitPages[g.Key].Headers.ToList());

            splitPageHeaders = new List<string>();
            //define and load non mount headers from split page
            var headersSplitPage = splitPage.Headers.ToList();
            splitPageHeaders.AddRange(headersSplitPage); //normal
            splitPageHeaders.AddRange(headersExt); //ext
        }

        /// <summary>
        /// Maps queryKey to the outer split key. It tries the upper-cased queryKey in SplitKeys
        /// first, then the mount-from-root setting used as the key itself, then the
        /// mount-from-table setting looked up in SplitKeys. An unresolved key throws.
        /// </summary>
        string ResolveSplitKey(FlatTablePage page, ConfigBase config, string queryKey)
        {
            var settings = config.SessionConfig.CustomConfigs;
            string queryKeyFromPages = "";
            var queryKeyIndex = queryKey.ToUpper();
            if(page.SplitPageCtxExtension.SplitKeys.ContainsKey(queryKeyIndex))
            {
                queryKeyFromPages = page.SplitPageCtxExtension.SplitKeys[queryKeyIndex];
            }
            else if(settings.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT))
            {
                queryKeyFromPages = settings[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT];
            }
            else if(settings.ContainsKey(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE))
            {
                var queryKeyIndexMount = settings[ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromCopyHEADER + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromTABLE].ToUpper();
                if(page.SplitPageCtxExtension.SplitKeys.ContainsKey(queryKeyIndexMount))
                {
                    queryKeyFromPages = page.SplitPageCtxExtension.SplitKeys[queryKeyIndexMount];
                }
            }

            if(string.IsNullOrEmpty(queryKeyFromPages))
            {
                throw new Exception($"split table key is not resolved.");
            }

            //queryKeyFromPages is outer key, queryKey is inner key
            //will inject here if not exists in case that will not create a new context chain. so that will not loss any status in calculation.
            var splitCtx = page.SplitPageCtxExtension;
            // When queryKey itself is not a split key, its counters are copied from the outer
            // key's current values. These are value copies, so later updates to one key do not
            // reach the other, and CheckTableFinish also checks this added key.
            if(!splitCtx.SplitKeys.ContainsKey(queryKeyIndex))
            {
                this.queryKeyGroups[queryKey] = queryKey;
                this.stopRowGroups[queryKey] = stopRowGroups[queryKeyFromPages];
                this.pageRespPlusParseTimeGroups[queryKey] = pageRespPlusParseTimeGroups[queryKeyFromPages];
                totalRowsReadGroups[queryKey] = totalRowsReadGroups[queryKeyFromPages];
                totalRowsResponsedGroups[queryKey] = totalRowsResponsedGroups[queryKeyFromPages];
            }
            return queryKeyFromPages;
        }

        /// <summary>
        /// Checks every key that has a read counter, including keys added by ResolveSplitKey.
        /// </summary>
        public void CheckTableFinish(ConfigBase config, Stopwatch sw)
        {
            foreach(var key in this.totalRowsReadGroups.Keys)
            {
                this.CheckSplitFullTableFinish(config, key, sw);
            }
        }

        /// <summary>
        /// Compares total rows read against the stop row when one is set, else against the count
        /// the response reported. A shortfall is logged as an error and thrown below the Row drop
        /// level, otherwise reported as progress. Example: a stop of 500 with 300 read gives
        /// "300/500"; with no stop, 1000 reported and 1000 read goes to the success branch.
        /// </summary>
        private void CheckSplitFullTableFinish(ConfigBase config, string key, Stopwatch sw)
        {

            var retryHandling = config.RetryHandling;
            var displayName = $"[{this.queryKeyGroups[key]}] ";

            var stopAtRowIndex = this.stopRowGroups[key];
            var totalRowRead = this.totalRowsReadGroups[key];
            var totalRowResponsed = this.totalRowsResponsedGroups[key];

            if(stopAtRowIndex!=null && totalRowRead < stopAtRowIndex)
            {
                this.PrintErrorSource(config, key, $"{totalRowRead}/{stopAtRowIndex}" , new Exception("unexpected [row count] detected"));
                if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Row)
                {
                    throw new Exception($"{displayName}[total]={totalRowRead}/{stopAtRowIndex} was read");
                }
                else
                {
                    LogProgress(new ProgressMsg
                    {
                        LoggerLevel="[PageContext]",
                        ProgressMessage = $"{displayName}[total]={totalRowRead}/{stopAtRowIndex} was read, Elapsed={sw.Elapsed}"
                    });
                }
            }
            else if(stopAtRowIndex==null && totalRowRead < totalRowResponsed)
            {

                this.PrintErrorSource(config, key, $"{totalRowRead}/{totalRowResponsed}" , new Exception("unexpected [row count] detected"));
                if(retryHandling.DropDataOnErrorScopeLevel < DropDataOnErrorScopeLevels.Normalized.Row)
                {
                    throw new Exception($"{displayName}[total]={totalRowRead}/{totalRowResponsed} was read");
                }
                else
                {
                    LogProgress(new ProgressMsg {
                        LoggerLevel="[PageContext]",
                        ProgressMessage = $"{displayName}[total]={totalRowRead}/{totalRowResponsed} was read, Elapsed={sw.Elapsed}"
                    });
                }
            }
            else
            {
                // When a stop row is set and was reached, the stop row is reported as the total
                // even if more rows were read.
                if(stopAtRowIndex != null)
                {
                    LogProgress(new ProgressMsg {
                        LoggerLevel="[PageContext]",
                        ProgressMessage = $"{displayName}[total]={stopAtRowIndex} was read, Elapsed={sw.Elapsed}"
                    });
                }
                else
                {
                    LogProgress(new ProgressMsg {
                        LoggerLevel="[PageContext]",
                        ProgressMessage = $"{displayName}[total]={totalRowRead} was read, Elapsed={sw.Elapsed}"
                    });
                }
            }

        }

        /// <summary>
        /// Returns "[name] ". With no ctxKey the name is the configured query key, or empty if none
        /// is set; otherwise it is the key's registered display name or the key itself. Example: a
        /// null ctxKey and no query key setting give "[] ".
        /// </summary>
        public string GetDisplayName(ConfigBase config, string ctxKey)
        {
            ParameterTable settings = config.SessionConfig.CustomConfigs;

            var queryKey = "";
            if(string.IsNullOrEmpty(ctxKey))
            {
                if(settings.ContainsKey(ConfigBase.CONTEXT_QUERY_QueryKey))
                {
                    queryKey = settings[ConfigBase.CONTEXT_QUERY_QueryKey];
                }
            }
            else
            {
                queryKey = this.queryKeyGroups.ContainsKey(ctxKey) ? this.queryKeyGroups[ctxKey] : ctxKey;
            }
            return "[" + queryKey + "] ";
        }

        /// <summary>
        /// Counts errors reported through the string and JToken overloads; the JsonReaderException
        /// overload does not change it.
        /// </summary>
        public int Errors
        {
            get; set;
        }

        public void PrintErrorSource(ConfigBase config, string ctxKey, string source, Exception ex)
        {
            string displayName = this.GetDisplayName(config, ctxKey);
            this.Errors++;
            this.log().Warn($"{displayName}[errors]={this.Errors} section=[{source}]", ex);
        }

        /// <summary>
        /// Tries to show the raw response around the token's position using the reflected line
        /// info. Any failure is swallowed and the whole token text is logged instead. No record of
        /// shown positions is kept here, so the same place can be printed repeatedly.
        /// </summary>
        public void PrintErrorSource(ConfigBase config, string ctxKey, JToken source, Exception ex)
        {
            string displayName = this.GetDisplayName(config, ctxKey);
            this.Errors++;

            Tuple<int, int, string> peekSource = null;
            if(this._lineNumberFieldNewtonsoft != null && this._linePositionFieldNewtonsoft != null)
            {
                try
                {
                    int lineNumber = (int)this._lineNumberFieldNewtonsoft.GetValue(source);
                    int linePosition = (int)this._linePositionFieldNewtonsoft.GetValue(source);
                    var peekSourceSection = this.PrintSource(null, null, this.sourceLines, lineNumber, linePosition);
                    peekSource = new Tuple<int, int, string>(lineNumber, linePosition, peekSourceSection);
                }
                catch {
                }
            }

            if(peekSource != null)
            {
                this.log().Warn($"{displayName}[errors]={this.Errors} possible error section from response in raw is ----->\r\n{peekSource.Item3}", ex);
            }
            else
            {
                this.log().Warn($"{displayName}[errors]={this.Errors} printing possible error section is turned off ----->\r\n{source.ToString()}", ex);
            }
        }

        /// <summary>
        /// Prints the area around a JSON parse error once per line number or position. Failures
        /// while extracting the section are swallowed and an empty section is logged; the Errors
        /// counter is not touched.
        /// </summary>
        public void PrintErrorSource(ConfigBase config, JsonReaderException ex)
        {
            if(this.printedSourcePositions.Contains(ex.LinePosition))
            {
                return;
            }
            if(this.printedSourceLineNumbers.Contains(ex.LineNumber))
            {
                return;
            }

            var peekSourceSection = "";
            try
            {
                peekSourceSection = this.PrintSource(
                    this.printedSourceLineNumbers, this.printedSourcePositions,
                    this.sourceLines, ex.LineNumber, ex.LinePosition
                    );
            }
            catch {
            }
            this.log().Error($"parse response in json failed. possible error section from response in raw is ----->\r\n{peekSourceSection}");
        }

        /// <summary>
        /// Returns the text around an error. A single-line source gives a character window around
        /// the position; otherwise it is a block of numbered lines with the error line marked. Zero
        /// lines take the second branch and yield an empty string. The position or line is recorded
        /// before extraction, so a failed extraction is not tried again.
        /// </summary>
        string PrintSource(List<int> printedLineNumbers, List<int> printedPositions, string[] lines, int lineNumber, int linePosition)
        {
            var peekSourceSection = "";
            if(lines.Count() == 1)
            {
                if(printedPositions != null)
                {
                    printedPositions.Add(linePosition);
                }

                var peekStart = linePosition - printSourceSectionSize;
                peekStart = peekStart < 0 ? 0 : peekStart;
                // Takes 2×printSourceSectionSize characters from peekStart, and Substring throws
                // when the line is shorter than that; both callers catch it. Example: position
                // 1200 with size 500 gives characters 700 to 1699.
                peekSourceSection = lines[0].Substring(peekStart, printSourceSectionSize * 2);
            }
            else
            {
                if(printedLineNumbers != null)
                {
                    printedLineNumbers.Add(lineNumber);
                }

                var lineStart = lineNumber - printSourceSectionLines;
                lineStart = lineStart < 0 ? 0 : lineStart;
                lines = lines.Skip(lineStart).Take(this.printSourceSectionLines * 2).ToArray();
                peekSourceSection = string.Join("\r\n", lines.Select((i, index) =>
                {
                    int lineIndex = lineStart + 1 + index;
                    // Each label pads the line number and the position, which is 0 except on the
                    // error line, to printSourceLinePosWidth.
                    return "[" + lineIndex.ToString().PadLeft(printSourceLinePosWidth) + "," + (lineIndex == lineNumber ? linePosition : 0).ToString().PadLeft(printSourceLinePosWidth) + "] " + (lineIndex == lineNumber ? ">>>>>>" : "----->")
                        + i;
                }));
            }

            return peekSourceSection;
        }

        /// <summary>
        /// Must run before EnumCalculatedRows. Builds headerRenameMap from custom settings whose
        /// key starts with the rename prefix, ignoring case. The rest of the key names the source
        /// header and the comma-separated value lists its output names. Example: suffix "amount"
        /// with value "Total, Net" maps AMOUNT to TOTAL and NET.
        /// </summary>
        public void SetupOutputVariables(TaskExtractorConfigTable table, ConfigBase config)
        {
            var settings = config.SessionConfig.CustomConfigs;

            // Empty values are skipped, pieces are trimmed and empty pieces removed. The prefix
            // length is cut from the key, which works because the match differs from the prefix
            // only by case.
            Tuple<string, string>[] rowNames = settings.Keys.Where(i => i.StartsWith(ConfigBase.CONTEXT_TABLE_FieldMapping_RenameHEADER, StringComparison.OrdinalIgnoreCase))
                .Where(i => !string.IsNullOrEmpty(settings[i]))
                .SelectMany(i => settings[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(ii => new Tuple<string,string>(ii.Trim(), i.Substring(ConfigBase.CONTEXT_TABLE_FieldMapping_RenameHEADER.Length).Trim()))
                ).ToArray();

            this.headerRenameMap = new Dictionary<string, List<string>>();
            foreach(var renameItem in rowNames)
            {
                var from = renameItem.Item2.ToUpper();
                var to = renameItem.Item1.ToUpper();
                if (!headerRenameMap.ContainsKey(from)) {
                    headerRenameMap[from] = new List<string>();
                }
                headerRenameMap[from].Add(to);
            }

            // Creates the field calculator from config and takes the output headers from the
            // table's fields in their order.
            this.CalculateFieldFlowCtx = new CalculateFieldFlowCtx(config);

            this.OutputHeaderSet = table.Fields.Select(i => i.FileColumnName).ToArray();
        }
    }
}
