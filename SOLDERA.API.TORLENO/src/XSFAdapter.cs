/*
 * Rewrites an XSF_STREAM document while it is streamed, using adapters that share state through
 * each source's status and through the cluster status. The document adapter stores a host ID
 * getter in the source status. The appdata adapter later calls that getter and loads the host's
 * application rows through a cluster cache that is filled 100 host IDs at a time. It writes those
 * rows as one element built from a text template and stores a map from old version ID to release
 * ID. The application adapter hides the elements it gets and records their versionid values. The
 * used adapter buffers each scope and replays only the elements whose versionid is both recorded
 * and mapped, so it emits records only once the other adapters have filled those source status
 * keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using SOLDERALog;
using SOLDERA.Common.API.StreamAdapter.XmlModification;
using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.API.TORLENO
{
    public static class XSFAdapter
    {
        /// <summary>
        /// Serializes FetchAppDataTable across all appdata adapters, so two sources cannot fill the
        /// same cluster cache at the same time.
        /// </summary>
        public static object DBAccessLock = new object();

        public static XmlAdapter.NodeAdapter FactorXSF_STREAMDocumentAdapter(
            string hostIdCmdTemplate,
            Func<string /* hostIdCmdTemplate */, string /* hwAssetTag */, string /* hostId */> getHostIdValue)
        {
            return new XmlAdapter.NodeAdapter(
                (@operator, operand) =>
                {
                    ((IDictionary<string, object>) operand.SourceStatus)["@getHostID"] = 
                        (Func<string>)(() =>
                            {
                                // When "@hostID" is absent, the asset tag key must already be in
                                // the status when the getter is called, or the indexer lookup
                                // fails.
                                return ((IDictionary<string, object>) operand.SourceStatus).ContainsKey("@hostID") ?
                                    (string) ((IDictionary<string, object>) operand.SourceStatus)["@hostID"] :
                                    getHostIdValue(
                                        hostIdCmdTemplate,
                                        (string) ((IDictionary<string, object>) operand.SourceStatus)["@OverwriteRecordElement2SourceStatusAdapter@hwAssetTag"]);
                            });

                    // invoke root adapter
                    XmlAdapter.DefaultAdapterMapByType[XmlNodeType.XmlDeclaration](@operator, operand);
                    return;
                });
        }

        /// <summary>
        /// Returns the adapter for the appdata element. It looks up the host's application rows and
        /// writes them as one element whose value is the template filled once per kept row. It also
        /// leaves the version map in the source status for the used adapter.
        /// </summary>
        public static XmlAdapter.NodeAdapter FactorXSF_STREAMAppdataAdapter(
            string applicationCmdTemplate,
            string applicationXmlTemplate,
            Func<string /* applicationCmdTemplate */ , string /* hostId */ , DataTable /* dtApp */> getAppDataTable)
        {
            bool isOldAppProcessBalance = true;
            bool isOldAppProcessGroupingByVersionId = true;
            // Both flags are fixed at true, so the derived flag is true || !true = true, and the
            // early return for end nodes below applies.
            bool isOldAppProcessWithoutSkipReading = isOldAppProcessBalance || !isOldAppProcessGroupingByVersionId;
            return new XmlAdapter.NodeAdapter(
                (@operator, operand) =>
                {
                    #region Old App Process Cleaner
                    // Without this return, the end node would run a second query and write a
                    // second copy of the element.
                    if (isOldAppProcessWithoutSkipReading && operand.RecordElement.NodeType == XmlNodeType.EndElement)
                        return;
                    #endregion

                    #region DB Query
                    // The getter comes from the document adapter, which must have run first for
                    // this source. A null ID becomes empty text, which counts as 0 when the block
                    // of IDs is computed.
                    var hostId = (string) ((Func <string>) ((IDictionary<string, object>) operand.SourceStatus)["@getHostID"])();
                    if (hostId == null)
                        hostId = "".ToString();

                    DataTable dt;
                    lock (DBAccessLock)
                    {
                        dt = FetchAppDataTable(
                            applicationCmdTemplate,
                            getAppDataTable,
                            operand,
                            hostId);
                    }

                    // The builder collects one template segment per kept row. Lookups is a fresh
                    // table for this element and receives one old-to-new version pair per fetched
                    // row.
                    var builder = new StringBuilder();
                    var lookups = new DataTable();
                    var syncRoot = new object();

                    lock (syncRoot)
                    {
                        // CombineAppColumns must run first because it fills maindir_H_A_S_H, one
                        // of the sort keys BuildAppOutputScope uses.
                        CombineAppColumns(dt, lookups);
                        BuildAppOutputScope(
                            applicationXmlTemplate,
                            dt,
                            builder);
                    }

                    // The map replaces any earlier "@RowMapByVersionId" of this source, so a later
                    // appdata element overwrites the pairs of an earlier one.
                    GroupingAppVersionId(
                                        operand,
                                        lookups);
                    #endregion

                    #region WRITE GUTTER BETWEEN SECTIONS
                    XmlAdapter.WriteWhitespaceRecordAdapter(@operator, operand);
                    #endregion

                    #region WRITE ELEMENT AND ATTRIBUTES
                    // A clone carries the new record, so the original operand's element is not
                    // changed. The new element keeps the name and takes the concatenated segments
                    // as its value.
                    var innerOperand = operand.Clone();
                    innerOperand.RecordElement = new RecordElement
                    {
                        Name = operand.RecordElement.Name,
                        Value = builder.ToString()
                    };
                    XmlAdapter.WriteElementAndXmlAdapter(@operator, innerOperand);
                    #endregion

                    #region Old App Process Cleaner
                    if (isOldAppProcessWithoutSkipReading == false)
                    {
                        #region SKIP ELEMENT INNER NODES, HIDE INNER NODES IN XSF_STREAM/appdata
                        var skipOperand = operand.Clone();
                        XmlAdapter.SkipElementAndInnerAdapter(@operator, skipOperand);
                        #endregion
                    }
                    #endregion
                    return;
                });
        }

        /// <summary>
        /// Turns the old-to-new pairs into a dictionary keyed by old version ID and stores it in
        /// the source status. The used adapter reads it there to translate versionid attributes.
        /// </summary>
        private static void GroupingAppVersionId(
            AdapterOperand operand,
            DataTable lookups)
        {
            #region REGROUP KEYS OF lookups BY VERSIONID
            IDictionary<string, DataRow> hashTableMap;
            lock (lookups.Rows)
            {
                // Rows with a null or empty old ID are dropped, and for a repeated old ID only the
                // first row is kept. Both steps use ordinal string equality, so ToDictionary meets
                // each key once. For pairs (7,12), (7,13) and ("",14), the map holds 7 → row
                // (7,12).
                hashTableMap = (
                    lookups.Rows
                    .Cast<DataRow>()
                    .Where(r=>r["versionId"] != DBNull.Value && string.IsNullOrEmpty((string)r["versionId"])==false)
                    .Distinct(new FuncEqualityComparer<DataRow>((a, b) => (string) a["versionId"] == (string) b["versionId"]))
                    .ToDictionary(r => (string) r["versionId"], r => r));
            }
            #endregion

            #region CARRY REGROUPED lookups TO OUTPUT SCOPE
            lock (operand.SourceStatus)
            {
                ((IDictionary<string, object>) operand.SourceStatus)["@RowMapByVersionId"] = hashTableMap;
            }
            #endregion
        }

        /// <summary>
        /// Sorts the fetched rows, keeps one row per version and product pair, and appends the
        /// template filled from each kept row to the builder.
        /// </summary>
        private static void BuildAppOutputScope(
            string applicationXmlTemplate,
            DataTable dt,
            StringBuilder builder)
        {
            #region GROUPING APP RECORDS BY DISC_SW_PROD_ID
            // Null and DBNull count as 0, and decimals are used directly. Any other value goes
            // through decimal.Parse of its text, which throws for non-numeric text. The string
            // "12" and the decimal 12 both give 12, so they compare equal.
            var getDecimalValue = (Func<DataRow, string, decimal>)
                                    ((row, name) =>
                                    {
                                        return
                                            (row[name] == null)
                                            || (row[name] == DBNull.Value) ?
                                                0 :
                                                row[name] is decimal ?
                                                (decimal)row[name] :
                                                decimal.Parse(row[name].ToString());
                                    });

            // The sort keys, in order, are the product ID, hidden, maindir and the maindir hash
            // set by CombineAppColumns. Each key is reduced to an int before comparing.
            var comparer = FactorReduceComparer(new string[] { "DISC_SW_PROD_ID", "hidden", "maindir"
                , "maindir_H_A_S_H"
            });
            DataRow[] grouping;

            lock(dt.Rows)
            {
                // OrderBy is stable and Distinct yields the first row of each group it treats as
                // equal. So, for every (versionid, DISC_SW_PROD_ID) pair, the row kept is the one
                // that sorts first.
                grouping = dt.Rows
                             .Cast<DataRow>()
                             .OrderBy(r => r, comparer)
                             .Distinct(new FuncEqualityComparer<DataRow>(
                                    (a, b) => getDecimalValue(a,"versionid") == getDecimalValue(b, "versionid")
                                    && getDecimalValue(a, "DISC_SW_PROD_ID") == getDecimalValue(b, "DISC_SW_PROD_ID"))).ToArray();
            }
            #endregion

            #region WRITE APP RECORDS INTO EXPECTED APPLICATION XML SEGMENTS
            // Segments are appended in sorted order with no separator between them.
            foreach (DataRow row in grouping)
            {
                lock(row)
                {
                    // Each row starts from a fresh copy of the template. Every column of dt,
                    // including maindir_H_A_S_H, has its #name# placeholder replaced, and
                    // placeholders that match no column stay in the text. With template <a
                    // v="#versionid#"/> and versionid 5, the segment is <a v="5"/>.
                    var outputSegment = new string(applicationXmlTemplate.ToArray());
                    foreach (DataColumn cl in dt.Columns)
                    {
                        // The column name becomes a regex pattern, matched case-insensitively as
                        // #name#. Values are decoded and then encoded, so an already encoded
                        // "&amp;" stays "&amp;" instead of becoming "&amp;amp;".
                        outputSegment = Regex.Replace(outputSegment, "#" + cl.ColumnName + "#", 
                                                        WebUtility.HtmlEncode(WebUtility.HtmlDecode(row[cl.ColumnName].ToString()))
                                                        , RegexOptions.IgnoreCase);
                    }
                    builder.Append(outputSegment);
                }
            }
            #endregion
        }

        /// <summary>
        /// Fills the maindir hash column in dtApp. It also adds one lookups row per app row,
        /// mapping oldversionid to versionid.
        /// </summary>
        private static void CombineAppColumns(
            DataTable dtApp, 
            DataTable lookups)
        {
            #region MAP BINDING COLUMN TYPES TO SPECIFIED lookups DATATABLE
            lock (lookups.Columns)
            {
                #region ADAPT INPUT COLUMNS OF XSF_ONLINE/appdatadependency DATA LAYER
                // These two columns are what GroupingAppVersionId reads.
                lookups.Columns.AddNew(new DataColumn("versionId", typeof(string)));
                lookups.Columns.AddNew(new DataColumn("releaseId", typeof(string)));
                #endregion
            }
            #endregion

            #region RENDER RELEATIONSHIP DATA LAYER INTO CLONED TABLE WITH RENAMED COLUMNS
            lock (dtApp.Rows)
            {
                foreach (DataRow appRow in dtApp.Rows)
                {
                    #region RELOCATE INTERMEDIATE CALCULATION COLUMN
                    // The column was requested in FetchAppDataTable. Reducing the maindir string
                    // alone gives only its length, so storing its hash gives the comparer an int
                    // that can differ between maindir values of equal length.
                    appRow["maindir_H_A_S_H"] = appRow["maindir"].GetHashCode();
                    #endregion

                    #region RENDER INPUT & OUTPUT DATA LAYER TO lookups TABLE
                    var lookupRow = lookups.NewRow();
                    // ToString turns DBNull into an empty string, and GroupingAppVersionId later
                    // drops such rows.
                    lookupRow["versionId"] = appRow["oldversionid"].ToString();
                    lookupRow["releaseId"] = appRow["versionid"].ToString();
                    lookups.Rows.Add(lookupRow);
                    #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the host's app table from a cache in the cluster status that is shared by all
        /// sources of the cluster. On a miss, it queries a whole block of 100 host IDs at once and
        /// caches every host of that block.
        /// </summary>
        private static DataTable FetchAppDataTable(
            string applicationCmdTemplate,
            Func<string /* applicationCmdTemplate */, string /* hostId */, DataTable> getAppDataTable,
            AdapterOperand operand,
            string hostId)
        {
            #region RELOCATE SQL INVOCATION OVER CLUSTER SCOPE
            IDictionary<string, DataTable> AppDataTableMap;
            DataTable AppDataTableTemplate;

            // Both cluster keys are created under the cluster lock. The template stays null until
            // the first query.
            lock(operand.ClusterStatus)
            {
                if (((IDictionary<string, object>)operand.ClusterStatus).ContainsKey("@AppDataTableMap") == false)
                {
                    ((IDictionary<string, object>)operand.ClusterStatus).Add("@AppDataTableMap", new Dictionary<string, DataTable>());
                }
                if (((IDictionary<string, object>)operand.ClusterStatus).ContainsKey("@AppDataTableTemplate") == false)
                {
                    ((IDictionary<string, object>)operand.ClusterStatus).Add("@AppDataTableTemplate", null);
                }

                AppDataTableMap = (IDictionary<string, DataTable>)((IDictionary<string, object>)operand.ClusterStatus)["@AppDataTableMap"];
                AppDataTableTemplate = (DataTable)((IDictionary<string, object>)operand.ClusterStatus)["@AppDataTableTemplate"];
            }

            lock (AppDataTableMap)
            {
                // Every ID of the block gets an entry below, so later hosts of the same block find
                // their entry and skip the query.
                if (AppDataTableMap.ContainsKey(hostId) == false)
                {
                    #region FIXED-SIZE CONTINOUS NUMERIC ID GROUPING
                    int idDenominator = 100;
                    // The host ID must be numeric text, or empty when no ID was found, which
                    // counts as 0. It is floored into a block of 100 consecutive IDs. For example,
                    // "1234" gives quotient 12, base 1200, and the batch covers IDs 1200 to 1299.
                    int idQuotient = (int)Math.Floor(double.Parse(hostId == "" ? "0" : hostId) / (idDenominator + 0.0d));
                    int baseIndex = idQuotient * idDenominator;
                    // The zero elements are ignored and only the index is used, giving baseIndex
                    // through baseIndex + 99.
                    int[] hostBindingIdGroup = new int[idDenominator].Select((zero, i) => i + baseIndex).ToArray();
                    #endregion
                    #region provide hostIdListCmd to improve query performance
                    if (0 == 0)
                    {
                        var hostIdListCmd = string.Join(",", hostBindingIdGroup.Select(i => i.ToString()));
                        // Only the exact text "in(@hostIdList)" is replaced, so other spacing or
                        // case reaches the query unchanged. Base 1200 yields "1200,1201,...,1299".
                        // The change affects only this parameter's copy of the string.
                        applicationCmdTemplate = applicationCmdTemplate.Replace("in(@hostIdList)", "in(" + hostIdListCmd + ")");
                        SOLDERALogger.DEFAULT.Info("FileAdapter: hostIdListCmd: " + hostIdListCmd);
                    }
                    #endregion
                    // The query runs with "0" as the host argument. Rows for the whole block come
                    // back in one table and are split by HOST_ID below.
                    var inputCtrlOperand = getAppDataTable(applicationCmdTemplate, "0");

                    // The first table fetched in a cluster becomes the template. It is the same
                    // object that is cleared below, so the template ends up with the query's
                    // schema and no rows.
                    if (AppDataTableTemplate == null)
                    {
                        AppDataTableTemplate = inputCtrlOperand;
                        lock (operand.ClusterStatus)
                            ((IDictionary<string, object>)operand.ClusterStatus)["@AppDataTableTemplate"] = AppDataTableTemplate;
                    }

                    // Rows are copied into one table per HOST_ID text, made by CloneWithSchema
                    // when first seen. A host that already has a table gets the new rows added to
                    // it.
                    foreach (DataRow row in inputCtrlOperand.Rows)
                    {
                        #region ON DEMAND INSERT
                        var fkHostId = row["HOST_ID"].ToString();
                        DataTable copySource;
                        if (AppDataTableMap.ContainsKey(fkHostId))
                        {
                            copySource = AppDataTableMap[fkHostId];
                        }
                        else
                        {
                            copySource = inputCtrlOperand
                                                .CloneWithSchema();
                            AppDataTableMap.Add(fkHostId, copySource);
                        }
                        copySource.ImportRow(row);
                        #endregion
                    }
                    #region Memory cleaner
                    // ImportRow put copies into the per-host tables, so clearing the fetched table
                    // leaves them intact.
                    inputCtrlOperand.Clear();
                    #endregion

                    // Each ID of the block that got no rows is mapped to the one shared template
                    // table, so all such hosts share that object.
                    for (var i = 0; i < hostBindingIdGroup.Length; i++)
                    {
                        #region INITIALIZE FIXED BINDING PARTITION
                        var fkHostId = hostBindingIdGroup[i].ToString();
                        #region BEGIN DEMAND INITIALIZATION
                        if (AppDataTableMap.ContainsKey(fkHostId) == false)
                        {
                            AppDataTableMap.Add(fkHostId, AppDataTableTemplate);
                        }
                        #endregion
                        #endregion
                    }
                }
            }
            #endregion

            #region INITIALIZE IDENTITY-TYPED DATATABLE
            DataTable result;
            lock (AppDataTableMap)
            {
                // A host ID with no entry falls back to the template.
                result = AppDataTableMap.ContainsKey(hostId) ? AppDataTableMap[hostId] : AppDataTableTemplate;
            }

            // CombineAppColumns writes this column in every row, so it is requested here. When
            // result is the shared template, that shared table gets the column too.
            lock(result.Columns)
            {
                #region APPEND INTERMEDIATE CALCULATION COLUMN
                result
                    .Columns
                    .AddNew(new DataColumn("maindir_H_A_S_H", typeof(Int32)));
                #endregion
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Builds a row comparer over the given columns in which each value is first reduced to an
        /// int.
        /// </summary>
        private static IComparer<DataRow> FactorReduceComparer(string[] keys)
        {
            // Null and DBNull give 0 and an int stays as it is. A string gives its length, so
            // "abc" and "xyz" both give 3. Long, decimal and double are cast to int, so 12.9 gives
            // 12. DateTime uses its ticks and TimeSpan its milliseconds, and any other value gives
            // the length of its text.
            var getReducedValue = (Func<object, int>)
                                    (value =>
                                    {
                                        if (value == null || value == DBNull.Value)
                                            return 0;
                                        if (value is int)
                                            return (int) value;
                                        if (value is string)
                                            return ((string) value).Length;
                                        if (value is long)
                                            return (int) (long) value;
                                        if (value is decimal)
                                            return (int) (decimal) value;
                                        if (value is double)
                                            return (int) (double) value;
                                        if (value is DateTime)
                                            return (int) ((DateTime) value).Ticks;
                                        if (value is TimeSpan)
                                            return (int) ((TimeSpan) value).TotalMilliseconds;
                                        return value.ToString().Length;
                                    });

            // The reduced ints are compared by subtraction. How the keys combine is left to
            // FactorKeyComparer.
            return FunctionalComparerHelper.FactorKeyComparer<int>(
                keys,
                getReducedValue,
                (a, b) => a - b);
        }

        #region Self-Branched RecordElement Dependency
        /// <summary>
        /// Built once by an immediately invoked factory when the class is initialized, so all
        /// sources share this adapter and its node-type map. Per-source state lives only in the
        /// source status.
        /// </summary>
        public static XmlAdapter.NodeAdapter XSF_STREAMApplicationAdapter = new Func<XmlAdapter.NodeAdapter>(() =>
        {
            #region DEFAULT BY TYPE & STARTELEMENT ADAPTER
            var adapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(
                item => item.Key,
                item =>
                {
                    var nodeType = item.Key;
                    switch (nodeType)
                    {
                        case (XmlNodeType.Element):
                            {
                                // With this flag true, the element's start tag, attributes and
                                // empty-element end are not written, while its versionid values
                                // are still recorded.
                                bool isHideOldApplication = true;

                                return new XmlAdapter.NodeAdapter(
                                    (@operator, operand) =>
                                    {
                                        var reader = @operator.Reader.Accessor;
                                        var writer = @operator.Writer.Accessor;

                                        if (isHideOldApplication == false)
                                        {
                                            writer.WriteStartElement(operand.RecordElement.Name);
                                            writer.WriteAttributes(reader, false);
                                        }

                                        var handleScope = operand.SourceStatus;
                                        IList<string> applicationStorage;
                                        // Distinct versionid values are collected into a
                                        // per-source list under "@OldAppVersionidStorage", which
                                        // is created on first use. The used adapter checks IDs
                                        // against this same list.
                                        lock (handleScope)
                                        {
                                            if (handleScope.ContainsKey("@OldAppVersionidStorage") == false)
                                            {
                                                handleScope.Add("@OldAppVersionidStorage", new List<string>());
                                            }

                                            applicationStorage = (IList<string>)handleScope["@OldAppVersionidStorage"];

                                            var CNT = reader.AttributeCount;
                                            for (var i = 0; i < CNT; i++)
                                            {
                                                reader.MoveToAttribute(i);
                                                // The match is case-sensitive, unlike the template
                                                // placeholders.
                                                if (reader.Name == "versionid")
                                                {
                                                    lock (applicationStorage)
                                                    {
                                                        if (applicationStorage.Contains(reader.Value) == false)
                                                        {
                                                            applicationStorage.Add(reader.Value);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        #region backtrace to self-consuming element
                                        // Returns the reader from the last attribute to the
                                        // element node, so later reads start from the element
                                        // rather than an attribute.
                                        reader.MoveToElement();
                                        #endregion

                                        if (isHideOldApplication == false && reader.IsEmptyElement)
                                        {
                                            writer.WriteEndElement();
                                        }
                                    });
                            }
                        default:
                            {
                                return item.Value;
                            }
                    }
                });
            #endregion

            // Dispatches each node to the map by its type. A type missing from the default map
            // fails on the dictionary lookup.
            return new XmlAdapter.NodeAdapter(
                (@operator, operand) =>
                {
                    adapterMapByType[operand.RecordElement.NodeType](@operator, operand);
                    return;
                });
        })();

        /// <summary>
        /// Returns a scope adapter whose first part buffers every node of a source. Its second part
        /// replays only the runs of records whose versionid maps to a release ID, with that ID
        /// written in place of the old one.
        /// </summary>
        public static XmlAdapter.NodeAdapter FactorXSF_STREAMUsedAdapter(
            string releaseIdCmdTemplate,
            Func<string, DataTable> getReleaseIdValue)
        {
            // Each file has its own source status, so the buffered records are kept there and
            // files read in parallel do not mix their records.
            Func<AdapterOperand, List<RecordElement>> getRecords = (opr) =>
            {
                lock (opr.SourceStatus)
                {
                    if (!opr.SourceStatus.ContainsKey("@XSF_STREAMUsedAdapter_Records"))
                        opr.SourceStatus.Add("@XSF_STREAMUsedAdapter_Records", new List<RecordElement>());
                    return (List<RecordElement>)opr.SourceStatus["@XSF_STREAMUsedAdapter_Records"];
                }
            };
            // Buffered Element records are replayed through StartElementAdapter, and every other
            // type keeps its default adapter.
            var adapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(
                item => item.Key,
                item =>
                {
                    var nodeType = item.Key;
                    switch (nodeType)
                    {
                        case (XmlNodeType.Element):
                            {
                                return XmlAdapter.StartElementAdapter;
                            }
                        default:
                            {
                                return item.Value;
                            }
                    }
                });

            return
                XmlAdapter.FactorElementScopeAdapter(
                    new XmlAdapter.NodeAdapter(
                        (optRead, oprRead) =>
                        {
                            // Appends the reader's current node to this source's buffer.
                            XmlAdapter.RecordElementMacro(optRead.Reader.Accessor, getRecords(oprRead));
                        }),
                    new XmlAdapter.NodeAdapter(
                        (optEnd, oprEnd) =>
                        {
                            var operand = oprEnd;
                            var records = getRecords(oprEnd);
                            var emitRecords = new List<RecordElement>();

                            lock (emitRecords)
                            lock (operand.SourceStatus)
                            lock (records)
                            {
                                var handleScope = operand.SourceStatus;
                                IList<string> applicationStorage;
                                IDictionary<string, DataRow> lookupResult;
                                // Both keys are created empty when absent, so a scope handled
                                // before any application or appdata node emits nothing.
                                lock (handleScope)
                                {
                                    if (handleScope.ContainsKey("@OldAppVersionidStorage") == false)
                                    {
                                        handleScope.Add("@OldAppVersionidStorage", new List<string>());
                                    }
                                    applicationStorage = (IList<string>)handleScope["@OldAppVersionidStorage"];
                                    if (handleScope.ContainsKey("@RowMapByVersionId") == false)
                                    {
                                        handleScope.Add("@RowMapByVersionId", new Dictionary<string, DataRow>());
                                    }
                                    lookupResult = (IDictionary<string, DataRow>)handleScope["@RowMapByVersionId"];
                                }


                                #region PROCESS THE RECORDS OF CURRENT SCOPE, BUFFERINNG
                                // One enumerator walks the buffer in step with the versionid
                                // attributes. Each versionid attribute claims the run of records
                                // from the enumerator's position up to, but not including, the
                                // next Element record. So an element without a versionid is swept
                                // into the previous element's run.
                                var handleIterator = records.GetEnumerator();
                                bool isIteratorPositioned = false;
                                foreach (var currentRow in records
                                    .Where(
                                        r => r.NodeType == XmlNodeType.Attribute && r.Name == "versionid"))
                                {
                                    var versionId = currentRow.Value;
                                    bool evalReleaseIdExist;
                                    lock (applicationStorage)
                                    {
                                        evalReleaseIdExist = applicationStorage.Contains(versionId);
                                    }

                                    // A recorded ID is replaced in the buffered record itself, so
                                    // the emitted attribute carries the release ID. If there is no
                                    // row or the releaseId is empty, the value becomes null or
                                    // empty and the run is dropped. An unrecorded ID leaves the
                                    // flag false, so its run is dropped with its value unchanged.
                                    if (evalReleaseIdExist)
                                    {
                                        DataRow dr;
                                        lock (lookupResult)
                                        {
                                            dr = lookupResult.ContainsKey(versionId) ? lookupResult[versionId] : null;
                                        }
                                        var replaceVersionId = dr == null ? null : (string) dr["releaseId"];

                                        // ALTERED VERSION OF HIDDEN RECORDS
                                        currentRow.Value = replaceVersionId;
                                        evalReleaseIdExist = !string.IsNullOrEmpty(replaceVersionId);
                                    } // marking App Data-layer
                                    // The first pass moves onto the first record, so the first run
                                    // also takes any records before the first element.
                                    if (isIteratorPositioned == false)
                                    {
                                        handleIterator.MoveNext();
                                        isIteratorPositioned = true;
                                    }
                                    // For records E1, versionid=7, name, E2, versionid=9, where 7
                                    // maps to "12" and 9 was never recorded, the first pass emits
                                    // E1, versionid=12 and name and stops on E2. The second pass
                                    // skips E2 and versionid=9.
                                    do
                                    {
                                        if (evalReleaseIdExist)
                                            emitRecords.Add(handleIterator.Current); // reference to buffer with buffering record
                                    } while (handleIterator.MoveNext() 
                                                && ((handleIterator.Current == null)
                                                || handleIterator.Current.NodeType != XmlNodeType.Element));
                                }
                                // load all emit records and then invoke macro for all
                                XmlAdapter.PlayElementMacro(
                                    optEnd,
                                    oprEnd,
                                    adapterMapByType,
                                    emitRecords.ToArray() /* new records to '@recordElements'*/);
                                #endregion

                                #region Memory cleaner
                                // Clearing the buffer after the replay starts this source's next
                                // scope with no leftover records.
                                records.Clear();
                                #endregion
                                return;
                            }
                        }));
        }


        #endregion
    }
}
