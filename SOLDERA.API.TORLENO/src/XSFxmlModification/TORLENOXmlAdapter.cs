/*
 * Rewrites inventory XML by plugging delegates into XmlAdapter. A document adapter stores a lazy
 * host-id lookup in SourceStatus. The applicationdata adapter uses that host id to fetch
 * application rows, which are cached per block of 100 hosts in ClusterStatus, renders an XML
 * template per row, and writes the result as the element's content. Meanwhile the applicationdata
 * adapter stores an old-to-new version id map under @RowMapByVersionId, and the application
 * adapter collects the versionid values it sees under @OldAppVersionidStorage. The usage adapter
 * then keeps only record segments whose versionid is in that collection and maps to a non-empty
 * release id, so the document adapter must run before applicationdata, and both keys must be
 * filled before usage records are replayed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.XSFxmlModification
{
    public static class TORLENOXmlAdapter
    {
        /// <summary>
        /// Returns a fresh default instance per call, so a caller can change it without affecting
        /// other readers.
        /// </summary>
        public static XmlReaderSettings FactorXmlReaderSettings()
        {
            return new XmlReaderSettings();
        }

        public static XmlWriterSettings FactorXmlWriterSettings()
        {
            return new XmlWriterSettings
            {
                Encoding = UpperCaseUTF8Encoding.UpperCaseUTF8
            };
        }

        public static XmlAdapter.NodeAdapter FactorTORLENODocumentAdapter(string hostIdCmdTemplate, Func<string, string, string> getHostIdValue)
        {
            return new XmlAdapter.NodeAdapter((@operator, operand) =>
            {
                operand.SourceStatus["@getHostID"] = new Func<String>(() =>
                {
                    // The looked-up value is not written back to @hostID, so each invocation
                    // without that key calls getHostIdValue again.
                    return operand.SourceStatus.ContainsKey("@hostID")
                        ? (String)operand.SourceStatus["@hostID"]
                        : getHostIdValue(hostIdCmdTemplate, (String)operand.SourceStatus["@OverwriteRecordElement2SourceStatusAdapter@hwAssetTag"]);
                });
                XmlAdapter.DefaultAdapterMapByType[XmlNodeType.XmlDeclaration](@operator, operand);
            });
        }

        /// <summary>
        /// Holds no entries; it is passed to Xml2Xml as the route map next to
        /// TORLENOAdapterMapByType.
        /// </summary>
        internal static IDictionary<Func<String, Boolean>, XmlAdapter.NodeAdapter> TORLENOAdapterMapByRoute = new Dictionary<Func<String, Boolean>, XmlAdapter.NodeAdapter>()
        {
        };

        /// <summary>
        /// A copy of the default type map, built once when the class initializes, in which only the
        /// Text entry is replaced; every other node type keeps its default adapter.
        /// </summary>
        internal static IDictionary<XmlNodeType, XmlAdapter.NodeAdapter> TORLENOAdapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
        {
            switch (item.Key)
            {

                case XmlNodeType.Text:
                    return new XmlAdapter.NodeAdapter((@operator, operand) =>
                    {
                        // Escaping here and then writing raw keeps the writer from escaping the
                        // text a second time; for example, the text A<B&"C" is written as
                        // A&lt;B&amp;&quot;C&quot;.
                        var text = SecurityElement.Escape(operand.RecordElement.Value);
                        @operator.Writer.Accessor.WriteRaw(text);
                    });
            }
            return item.Value;
        });

        /// <summary>
        /// Built once by an immediately invoked Func, so its private type map and the
        /// isHideOldApplication closure are shared by every document it handles. The returned
        /// adapter looks up the node's type in that map and calls the entry it finds.
        /// </summary>
        public static XmlAdapter.NodeAdapter TORLENOApplicationAdapter = new Func<XmlAdapter.NodeAdapter>(() =>
        {
            var adapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
            {
                switch (item.Key)
                {


                    case XmlNodeType.Element:
                        // Fixed at true, so the start tag of an application element, and the end
                        // tag of an empty one, are not written here; the element adapter only adds
                        // the element's versionid values to shared storage.
                        var isHideOldApplication = true;
                        return new XmlAdapter.NodeAdapter((@operator, operand) =>
                        {
                            var reader = @operator.Reader.Accessor;
                            var writer = @operator.Writer.Accessor;

                            if (!isHideOldApplication)
                            {
                                writer.WriteStartElement(operand.RecordElement.Name);
                                writer.WriteAttributes(reader, false);
                            }

                            //gathering the old app versionids of this app cluster
                            lock (operand.SourceStatus)
                            {
                                // The list is created on first use and shared through SourceStatus
                                // with FactorTORLENOUsedAdapter, which checks it to decide which
                                // versionid values are known. Each value is added once, so a
                                // versionid repeated across application elements is stored a
                                // single time.
                                if (!operand.SourceStatus.ContainsKey("@OldAppVersionidStorage"))
                                    operand.SourceStatus.Add("@OldAppVersionidStorage", new List<String>());
                                var oldAppVersioinidStorage = (IList<String>)operand.SourceStatus["@OldAppVersionidStorage"];
                                var attrCount = reader.AttributeCount;
                                for (int i = 0; i < attrCount; i++)
                                {
                                    // MoveToAttribute leaves the reader on an attribute, which is
                                    // why MoveToElement follows the loop: IsEmptyElement only
                                    // reports correctly when the reader is on the element node.
                                    reader.MoveToAttribute(i);
                                    if (reader.Name == "versionid")
                                    {
                                        lock (oldAppVersioinidStorage)
                                            if (!oldAppVersioinidStorage.Contains(reader.Value))
                                                oldAppVersioinidStorage.Add(reader.Value);
                                    }
                                }

                            }
                            //end of gathering the old app versionids of the app cluster

                            reader.MoveToElement();
                            if (!isHideOldApplication)
                            {
                                if (reader.IsEmptyElement)
                                    writer.WriteEndElement();
                            }
                        });

                }
                return item.Value;
            });
            return new XmlAdapter.NodeAdapter((@operator, operand) =>
            {
                var adapter = adapterMapByType[operand.RecordElement.NodeType];
                adapter(@operator, operand);
            });
        })();

        public static XmlAdapter.NodeAdapter FactorTORLENOAppdataAdapter(string applicationCmdTemplate, string applicationXmlTemplate, Func<string, string, DataTable> getAppDataTable)
        {
        
            // Both flags are true, so isOldAppProcessWithoutSkipReading is true: end-element
            // records return immediately and the closing SkipElementAndInnerAdapter call is never
            // reached.
            bool doSkip_doReadAppTable = true, doOnlyFixApp_doReadAppTable= true;
            var isOldAppProcessWithoutSkipReading = (doSkip_doReadAppTable || doOnlyFixApp_doReadAppTable == false);                    
            return new XmlAdapter.NodeAdapter((@operator, operand) =>
            {
                if (isOldAppProcessWithoutSkipReading && operand.RecordElement.NodeType == XmlNodeType.EndElement)
                    return;

                // A null host id becomes "", which FetchAppDataTable reads as host block 0.
                var hostId = (((Func<String>)operand.SourceStatus["@getHostID"]).Invoke() ?? "").ToString();

                DataTable dtApp;
                lock (DBAccessLock)
                {
                    dtApp = FetchAppDataTable(applicationCmdTemplate, getAppDataTable, operand, hostId);
                }

                var builder = new StringBuilder();
                var lookups = new DataTable();
                lock (new object())
                {
                    CombineAppColumns(dtApp, lookups);
                    BuildAppOutputScope(applicationXmlTemplate, dtApp, builder);
                }

                GroupingAppVersionId(operand, lookups);

                XmlAdapter.WriteWhitespaceRecordAdapter(@operator, operand);

                // The cloned operand gets a new record carrying the original element name, with
                // the joined template fragments as its Value; the original operand's RecordElement
                // is not reassigned, so the skip branch below still sees the source element.
                var nextOperand = operand.Clone();

                nextOperand.RecordElement = new RecordElement
                {
                    Name = operand.RecordElement.Name,
                    Value = builder.ToString()
                };

                XmlAdapter.WriteElementAndXmlAdapter
                    (@operator, nextOperand);
                if (!isOldAppProcessWithoutSkipReading)
                {
                    var nextOperand2 = operand.Clone();
                    XmlAdapter.SkipElementAndInnerAdapter
                        (@operator, nextOperand2);
                }
            });
        }
        public static void GroupingAppVersionId(AdapterOperand operand, DataTable lookups)
        {

            IDictionary<string, DataRow> mapping_oldGuid2NewGuid;
            lock (lookups.Rows)
                mapping_oldGuid2NewGuid = lookups.Rows.Cast<DataRow>()
                    .Where(r => r["versionId"] != DBNull.Value && !string.IsNullOrEmpty(r["versionId"] as String))
                    .Distinct(new FuncEqualityComparer<DataRow>((a, b) => a["versionId"] as String == b["versionId"] as String))
                    .ToDictionary(r => r["versionId"] as String, r => r);
            lock (operand.SourceStatus)
                operand.SourceStatus["@RowMapByVersionId"] = mapping_oldGuid2NewGuid;

        }
        /// <summary>
        /// Appends one filled copy of applicationXmlTemplate for each distinct row of dt. Reading
        /// versionid and DISC_SW_PROD_ID requires both columns in dt.
        /// </summary>
        public static void BuildAppOutputScope(string applicationXmlTemplate, DataTable dt, StringBuilder builder)
        {
            // Null and DBNull read as 0, and decimals are used as they are; anything else goes
            // through decimal.Parse of its text, so an int 500 becomes 500m, while non-numeric
            // text such as "abc" throws FormatException.
            Func<DataRow, string, decimal> getDecimalValue = (row, name) => row[name] == null || row[name] == DBNull.Value ? 0 : row[name] is decimal ? (decimal)row[name] : decimal.Parse(row[name].ToString());


            var reduceComparer = FactorReduceComparer(new[]{ "DISC_SW_PROD_ID",
                                        "hidden",
                                        "maindir",
                                        "maindir_H_A_S_H"});


            DataRow[] rows;
            lock (dt.Rows)
            {
                // Rows are sorted on DISC_SW_PROD_ID, hidden, maindir and maindir_H_A_S_H, then
                // reduced to one row per pair of numeric versionid and DISC_SW_PROD_ID. Because
                // Distinct keeps the first equal row it meets, the sort decides which duplicate
                // survives.
                var dtOrdered = dt.Rows.Cast<DataRow>().OrderBy(r=>r,reduceComparer);
                var dtReduced = dtOrdered.Distinct(new FuncEqualityComparer<DataRow>((a,b)=> getDecimalValue(a,"versionid")==getDecimalValue(b,"versionid") && getDecimalValue(a,"DISC_SW_PROD_ID")==getDecimalValue(b,"DISC_SW_PROD_ID")));
                rows = dtReduced.ToArray();
            }

            foreach (var row in rows)
            {
                string appXmlText;
                lock (row)
                {
                    appXmlText = new string(applicationXmlTemplate.ToArray());
                    // Every column in dt's schema is tried; a DBNull value turns into an empty
                    // string in its placeholder, and HtmlEncode also turns a double quote into
                    // &quot;, so the value cannot end the template's attribute early.
                    foreach (DataColumn column in dt.Columns)
                    {
                        // Each #column# placeholder is replaced case-insensitively, and
                        // placeholders without a column stay literal. Decoding before encoding
                        // avoids double encoding: "&lt;neutral&gt;" stays as it is, while "A&B"
                        // becomes "A&amp;B".
                        appXmlText = Regex.Replace(appXmlText, "#" + column.ColumnName + "#", WebUtility.HtmlEncode(WebUtility.HtmlDecode(row[column.ColumnName].ToString())), RegexOptions.IgnoreCase);
                    }
                    // Fragments are joined with no separator, in the sorted and reduced row order.
                    builder.Append(appXmlText);
                }
            }
        }

        /// <summary>
        /// Adds the string columns versionId and releaseId to the empty lookups table. Then, for
        /// every dtApp row, it stores maindir's hash code in maindir_H_A_S_H and adds one lookup
        /// row pairing oldversionid (as versionId) with versionid (as releaseId). Values go through
        /// ToString, so a DBNull oldversionid becomes an empty versionId, which
        /// GroupingAppVersionId later drops, and a decimal versionid 500 becomes "500". dtApp needs
        /// the maindir_H_A_S_H column that FetchAppDataTable adds.
        /// </summary>
        private static void CombineAppColumns(DataTable dtApp, DataTable lookups)
        {
            lock (lookups.Columns)
            {
                lookups.Columns.AddNew(new DataColumn("versionId", typeof(String)));
                lookups.Columns.AddNew(new DataColumn("releaseId", typeof(String)));
            }
            lock (dtApp.Rows) foreach (DataRow row in dtApp.Rows)
                {
                    row["maindir_H_A_S_H"] = row["maindir"].GetHashCode();
                    var lookup = lookups.NewRow();
                    lookup["versionId"] = row["oldversionid"].ToString();
                    lookup["releaseId"] = row["versionid"].ToString();
                    lookups.Rows.Add(lookup);
                }
        }

        /// <summary>
        /// A single static lock, so data fetches from every adapter built by
        /// FactorTORLENOAppdataAdapter run one at a time.
        /// </summary>
        public static object DBAccessLock = new object();

        public static DataTable FetchAppDataTable(string applicationCmdTemplate, Func<string, string, DataTable> getAppDataTable, AdapterOperand operand, string hostId)
        {
            IDictionary<string, DataTable> hostIdDtMap;
            DataTable appDtTemplate;
            lock (operand.ClusterStatus)
            {
                // Both entries are created on first use; the template stays null until the first
                // query returns.
                if (!operand.ClusterStatus.ContainsKey("@AppDataTableMap"))
                    operand.ClusterStatus.Add("@AppDataTableMap", new Dictionary<String, DataTable>());

                if (!operand.ClusterStatus.ContainsKey("@AppDataTableTemplate"))
                    operand.ClusterStatus.Add("@AppDataTableTemplate", (DataTable)null);
                hostIdDtMap = (IDictionary<String, DataTable>)operand.ClusterStatus["@AppDataTableMap"];
                appDtTemplate = (DataTable)operand.ClusterStatus["@AppDataTableTemplate"];
            }

            lock (hostIdDtMap)
            {
                if (!hostIdDtMap.ContainsKey(hostId))
                {
                    // Worked example: hostId "1234" gives hostCatNum 12, baseIndex 1200 and
                    // hostSubrange 1200 to 1299, while "" is read as 0 and gives 0 to 99.
                    // double.Parse throws on text that is not a number.
                    var hostCount = 100;
                    var hostCatNum = (int)Math.Floor(double.Parse(hostId == "" ? "0" : hostId) / hostCount); var baseIndex = hostCatNum * hostCount;
                    var hostSubrange = (new int[hostCount]).Select((zero,i) => i+baseIndex).ToArray();

                    var enableFilterIn =  true;
                    var replaceBetween = false;
                    var cmdTemplate = applicationCmdTemplate;
                    if (enableFilterIn)
                    {
                        var simplify = string.Join(",",hostSubrange.Select(i => i.ToString()));
                        // Only the exact text in(@hostIdList), with no spaces, is replaced, for
                        // example by in(1200,1201,…,1299); a command without that text runs
                        // unchanged. The @hostIdMIN/@hostIdMAX replacement below does not run,
                        // because replaceBetween is false.
                        cmdTemplate = cmdTemplate.Replace("in(@hostIdList)",  "in(" + simplify + ")");
                    }
                    if (replaceBetween)
                    {
                        cmdTemplate = cmdTemplate.Replace("@hostIdMIN", baseIndex.ToString()).Replace("@hostIdMAX", (baseIndex + hostCount - 1).ToString());
                    }

                    // The second argument is always "0"; which host a row belongs to comes from
                    // its HOST_ID column, not from this argument.
                    var dt = getAppDataTable(cmdTemplate, "0");

                    // The first table fetched in this cluster becomes the template. Because
                    // dt.Clear() below empties that same instance, the template keeps the schema
                    // but no rows, and serves as the table for hosts that returned none.
                    if (appDtTemplate == null)
                    {
                        appDtTemplate = dt;
                        lock (operand.ClusterStatus)
                            operand.ClusterStatus["@AppDataTableTemplate"] = appDtTemplate;
                    }
                    // Rows are split by the text of HOST_ID into one table per host, and hosts
                    // outside the queried block are cached too if the query returns them. dt must
                    // have a HOST_ID column.
                    foreach (DataRow dr in dt.Rows)
                    {
                        var iuHostId = (dr["HOST_ID"].ToString());
                        DataTable continuousDt;
                        if (hostIdDtMap.ContainsKey(iuHostId))
                            continuousDt = hostIdDtMap[iuHostId];
                        else
                        {
                            continuousDt = dt.CloneWithSchema();
                            hostIdDtMap.Add(iuHostId, continuousDt);
                        }
                        continuousDt.ImportRow(dr);
                    }
                    dt.Clear();

                    // Every id in the block that got no rows is mapped to the shared empty
                    // template, so later calls for any host in the block find a cache entry and
                    // skip the query.
                    for (var i = 0; i < hostSubrange.Length; i++)
                    {
                        var emptyHostId = hostSubrange[i].ToString();
                        if (!hostIdDtMap.ContainsKey(emptyHostId))
                            hostIdDtMap.Add(emptyHostId, appDtTemplate);
                    }
                }
            }

            DataTable dtHost;
            // A hostId whose text differs from every cached key, such as "0012" for host 12, is
            // not found and gets the empty template.
            lock (hostIdDtMap)
                dtHost = hostIdDtMap.ContainsKey(hostId) ? hostIdDtMap[hostId] : appDtTemplate;
            // Adds the int column that CombineAppColumns fills; this runs on every call, including
            // on cached tables and on the shared template.
            lock (dtHost.Columns)
                dtHost.Columns.AddNew(new DataColumn("maindir_H_A_S_H", typeof(int)));
            return dtHost;
        }

        /// <summary>
        /// Builds a row comparer over the given column keys by reducing each value to an int and
        /// passing a difference of ints to FunctionalComparerHelper.FactorKeyComparer. Strings
        /// reduce to their length, so "C:\A" and "C:\B" both give 4. Numbers are truncated, so
        /// decimal 12.9 gives 12. DateTime uses ticks, TimeSpan uses total milliseconds, and null
        /// and DBNull give 0.
        /// </summary>
        public static IComparer<DataRow> FactorReduceComparer(string[] keys)
        {
            Func<object, int> hashCode = value => {
                if(value==null || value==DBNull.Value)
                    return 0;
                if(value is int)
                    return (int)value;
                if(value is string)
                    return ((string)value).Length;
                if(value is long)
                    return (int)(long)value;
                if(value is decimal)
                    return (int)(decimal)value;
                if(value is double)
                    return (int)(double)value;
                if(value is DateTime)
                    return (int)((DateTime)value).Ticks;
                if(value is TimeSpan) 
                    return (int)((TimeSpan)value).TotalMilliseconds;
                return value.ToString().Length;
            };
            var comparer = FunctionalComparerHelper.FactorKeyComparer(keys,hashCode,(a,b) => a-b);
            return comparer;
        }
       
        /// <summary>
        /// Builds an adapter that buffers the records of an element scope in one list shared by all
        /// of its calls; when the scope ends, it replays only the parts tied to known application
        /// versionids. On replay, Element records go through StartElementAdapter.
        /// </summary>
        public static XmlAdapter.NodeAdapter FactorTORLENOUsedAdapter(string releaseIdCmdTemplate, Func<string, DataTable> getReleaseIdValue)
        {
            var records = new List<RecordElement>();
            var adapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
            {
                switch (item.Key)
                {
                    case XmlNodeType.Element:
                        return XmlAdapter.StartElementAdapter;
                }
                return item.Value;
            });




            var inputDecoder = XmlAdapter.FactorElementScopeAdapter(
                new XmlAdapter.NodeAdapter((optRead, oprRead) =>
                {
                    // Passes the reader and the shared list to RecordElementMacro; the end
                    // delegate below filters that list and then clears it.
                    XmlAdapter.RecordElementMacro(optRead.Reader.Accessor, records);
                }), //Extractor  
                new XmlAdapter.NodeAdapter((optEnd, oprEnd) =>
                {
                    var operand = oprEnd;
                    var emitRecords = new List<RecordElement>();
                    lock (emitRecords)
                    {
                        lock (operand.SourceStatus)
                            lock (records)
                            {
                                var status = operand.SourceStatus;
                                lock (status)
                                {
                                    // If the application and applicationdata adapters have not
                                    // stored their state yet, empty defaults are created here;
                                    // then no versionid counts as known and nothing is emitted.
                                    if (!status.ContainsKey("@OldAppVersionidStorage"))
                                        status.Add("@OldAppVersionidStorage", new List<String>());
                                    lock (records)
                                    {
                                        var oldAppVersionidStorage = (IList<String>)status["@OldAppVersionidStorage"];

                                        if (!status.ContainsKey("@RowMapByVersionId"))
                                            status.Add("@RowMapByVersionId", new Dictionary<string, DataRow>());
                                        var mapping_oldGuid2NewGuid = (IDictionary<string, DataRow>)status["@RowMapByVersionId"];
                                        // A lazy query over records, enumerated by the foreach
                                        // below while a second enumerator, emitRecords_p, walks
                                        // the same list.
                                        var versionIds = records.Where(r => r.NodeType == XmlNodeType.Attribute && r.Name == "versionid");

                                        //emit records by filtering out the records of unknown applications(versionId)
                                        var emitRecords_p = records.GetEnumerator();
                                        var isEmitStarted = false;
                                        // Records are grouped into segments: the first starts at
                                        // records[0] and every later one at an Element record, and
                                        // the n-th versionid attribute decides whether the n-th
                                        // segment is emitted. This relies on one versionid per
                                        // segment, in order; segments beyond the last versionid
                                        // are never emitted. Example: [Element, versionid=X, name,
                                        // Element, versionid=Y] gives segments 0–2 and 3–4, kept
                                        // when X and Y respectively are known.
                                        foreach (var record in versionIds)
                                        {
                                            var versionId = record.Value;
                                            Boolean isHonestVersionId;
                                            lock (oldAppVersionidStorage)
                                                isHonestVersionId = oldAppVersionidStorage.Contains(versionId);
                                            // A known versionid is rewritten in place to the
                                            // release id from @RowMapByVersionId, and its segment
                                            // is kept only if that release id is non-empty. An
                                            // unknown versionid keeps its value, and its segment
                                            // is dropped.
                                            if (isHonestVersionId)
                                            {
                                                DataRow row;
                                                lock (mapping_oldGuid2NewGuid)
                                                    row = mapping_oldGuid2NewGuid.ContainsKey(versionId) ? mapping_oldGuid2NewGuid[versionId] : null;
                                                var releaseId = row == null ? null : (String)row["releaseId"];
                                                record.Value = releaseId;
                                                isHonestVersionId = !String.IsNullOrEmpty(releaseId);
                                            }

                                            if (!isEmitStarted)
                                            {
                                                // The first MoveNext puts the enumerator on
                                                // records[0]; each later segment starts where the
                                                // previous do-while stopped, on an Element record.
                                                emitRecords_p.MoveNext();
                                                isEmitStarted = true;
                                            }
                                            // Null records do not end a segment; they are added
                                            // along with it.
                                            do
                                            {
                                                if (isHonestVersionId)
                                                    emitRecords.Add(emitRecords_p.Current);
                                            } while (emitRecords_p.MoveNext() && (emitRecords_p.Current == null || emitRecords_p.Current.NodeType != XmlNodeType.Element));
                                        }

                                        //end of emit records

                                        XmlAdapter.PlayElementMacro(optEnd, oprEnd, adapterMapByType, new Func<RecordElement[]>(() =>
                                        {
                                            lock (emitRecords)
                                                return emitRecords.ToArray();
                                        })());
                                        // Clearing the shared buffer keeps one scope's records
                                        // from being replayed again with the next scope.
                                        records.Clear();

                                    }
                                }
                            }
                    }


                }));

            return inputDecoder;
        }
    }
}
