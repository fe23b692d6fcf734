/*
 * Turns XML response bodies into flat tables with a streaming XmlReader. Each settings group names
 * a repeat path: every element at that path starts a row, and text below it becomes columns named
 * by their path relative to it. Several groups are parsed in one pass. A child group mounted under
 * a root group takes over when its mount element opens and hands back when it closes, and each
 * child row records which parent row it belongs to. ParseResponse is the session-handler entry,
 * PopulateSingleTable runs the same parser with one group, and the log set by Attach is used when
 * elements are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using System.Collections;
using System.Net.Http;
using SOLDERALog;

namespace SOLDERA.Common.API
{
    // for SOLDERA::Common::API::ConfigItem.SessionHandler
    public partial class XmlSessionHandler<T> : ConfigItem.ISessionHandler
        where T : FlatTablePage
    {

        // using as Attach(...)
        public void Attach(
            OAuthRequest sessionRequest,
            ConfigBase config,
            Func<string, ConfigBase, Tuple<HttpClient, HttpClientHandler>> factorHttpClient,
            Func<IBDNALog> log
            )
        {
            // The caller's log factory is invoked once here and wrapped with the "[XmlHandler] "
            // prefix, so the stored delegate returns that same wrapper on every call.
            var _log = new APILog(log()) { PrintLogName = "[XmlHandler] " };
            this.log = () => _log;
            this.factorHttpClient = factorHttpClient;
        }
        private Func<IBDNALog> log;
        private Func<string, ConfigBase, Tuple<HttpClient, HttpClientHandler>> factorHttpClient;

        public void Login(
            OAuthRequest sessionRequest,
            ConfigBase config
            )
        {
        }

        public void Logout(
            OAuthRequest sessionRequest,
            ConfigBase config
            )
        {
        }

        /* HTTP :status: :headers: :body: parse ----------------------------------------------------------------------*/
        public bool ParseResponse(
            ExecuteRequestBase executeRequest, ExecuteContext context,
            Type type, string contentType,
            ConfigBase config,
            out object result
            )
        {
            result = null;
            // The match is exact, so a type with parameters such as "text/xml; charset=utf-8"
            // reaches default and the method returns false with a null result.
            switch (contentType)
            {
                case "text/xml":
                    T _result;
                    if (ConvertQueryAPIResponseXML(executeRequest, context, type, config, out _result))
                    {
                        result = _result;
                        return true;
                    }
                    break;
                default:
                    break;
            }
            //
            return false;
        }

        /// <summary>
        /// Settings whose key starts with the PathOptions prefix map a path (the rest of the key)
        /// to an option name (the value). The result inverts this into upper-cased option name to
        /// list of paths, e.g. prefix+"ITEM" and prefix+"META" both set to "skip" give {"SKIP":
        /// ["ITEM","META"]}. Paths keep their case here but are compared with upper-cased names
        /// later.
        /// </summary>
        private Dictionary<string, List<string>> ParsePathOptions(
            IDictionary<string, string> settings
            )
        {
            Dictionary<string, string> pathOptions = settings.Keys
                .Where(i => i.StartsWith(ConfigBase.CONTEXT_TABLE_READER_PATH_PathOptionsHEADER))
                .ToDictionary(i => i.Substring(ConfigBase.CONTEXT_TABLE_READER_PATH_PathOptionsHEADER.Length), i => settings[i]);
            return pathOptions
                .GroupBy(i => i.Value)
                .ToDictionary(i => i.Key.ToUpper(), i => i.Select(ii => ii.Key).ToList());
        }

        /// <summary>
        /// The settings are keyed by group name, and each group must hold its repeat path under
        /// (ListRepeatFromSplitHEADER + name) upper-cased, or the lookup building refers throws.
        /// All per-group state below is keyed by group name, and the rowsSet instances only supply
        /// that key set.
        /// </summary>
        private FlatTableSplitPageCtx PopulateListByTableWithSplit(Dictionary<string, IDictionary<string, string>> settings,
            string responseBody
            )
        {
            var pathOptions =
                settings
                .ToDictionary(i => i.Key, i => ParsePathOptions(i.Value))
                ;
            // data group as list -> set
            Dictionary<string, T> rowsSet =
                settings
                .ToDictionary(i => i.Key, i => Activator.CreateInstance<T>())
                ;
            // data group -> list/dict
            Dictionary<string, List<string>> headSet =
                rowsSet
                .ToDictionary(i => i.Key, i => new List<string>())
                ;
            // path list
            Dictionary<string, List<string>> path =
                rowsSet
                .ToDictionary(i => i.Key, i => new List<string>())
                ;
            // element list record
            Dictionary<string, Dictionary<string, string>> row =
                rowsSet
                .ToDictionary(i => i.Key, i => (Dictionary<string, string>)null)
                ;
            // Finished rows stay header-to-text maps until the end, when all headers are known and
            // they can be laid out as arrays.
            Dictionary<string, List<Dictionary<string, string>>> rowsGrp =
                rowsSet
                .ToDictionary(i => i.Key, i => new List<Dictionary<string, string>>())
                ;

            // assume only one ROOT and one 'repeat from list'
            var refers =
                settings
                .ToDictionary(i => i.Key, i => i.Value[(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i.Key).ToUpper()])
                ;
            // Groups with a MountFromROOT setting, mapped to the group they mount under; the root
            // group is the one that names itself.
            var clusters =
                settings
                .Where(i=>i.Value.ContainsKey((ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i.Key + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT).ToUpper()))
                .ToDictionary(i=>i.Key, i=>i.Value[(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i.Key + ConfigBase.CONTEXT_TABLE_READER_PATH_MountFromROOT).ToUpper()])
                ;
            // For each root, maps the root repeat path plus the first segment of a child's repeat
            // path to that child's name, leaving out the root itself. For example, root R
            // repeating "ORDERS/ORDER" and child L repeating "LINES/LINE" give R ->
            // {"ORDERS/ORDER/LINES": "L"}.
            Dictionary<string, Dictionary<string, string>> clusterRowGrp =
                clusters.Values
                .Distinct()
                .ToDictionary(i => i, i => clusters
                    .Where(ii => ii.Value == i)
                    .Select(ii => ii.Key)
                    .Where(ii => ii != i)
                    .ToDictionary(
                        iii => settings[i][(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i).ToUpper()].TrimEnd('/') + '/' + settings[iii][(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + iii).ToUpper()].Split(new [] {'/'}, StringSplitOptions.RemoveEmptyEntries)[0],
                        iii => iii)
                )
                ;
            Dictionary<string, Dictionary<string, List<int>>> refRowIdx =
                settings
                .ToDictionary(i => i.Key, i => settings.ToDictionary(ii => ii.Key, ii => new List<int>()))
                ;
            Dictionary<string, string> nextGrp =
                rowsSet
                .ToDictionary(i => i.Key, i => (string)null)
                ;

            // When any group mounts, exactly one group must map to itself, or Single throws.
            var roo = (clusters.Count > 0 ? clusters.Where(i => i.Value == i.Key).Single().Key : rowsSet.ElementAt(0).Key);
            var cur = roo;
            // Splited Page
            FlatTableSplitPageCtx dataCtx = new FlatTableSplitPageCtx();
            dataCtx.QueryKeys = settings.Where(i => i.Value.ContainsKey((ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i.Key + ConfigBase.CONTEXT_TABLE_READER_PATH_OptionQueryKey).ToUpper()))
                .ToDictionary(i => i.Key, i => i.Value[(ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER + i.Key + ConfigBase.CONTEXT_TABLE_READER_PATH_OptionQueryKey).ToUpper()]);
            
            // DtdProcessing.Ignore lets a document with a DOCTYPE be read instead of rejected.
            var xr = XmlReader.Create(
                new StringReader(responseBody),
                new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore }
                );
            bool skipped = false;
            // Skip already leaves the reader on the node after the skipped subtree, so a further
            // Read would lose that node; the flag makes the loop look at it directly unless the
            // end was reached.
            while ((skipped && !xr.EOF) || xr.Read())
            {
                skipped = false;
                switch (xr.NodeType)
                {
                    case XmlNodeType.Element:
                        var key = xr.LocalName.ToUpper();
                        // SKIP entries are compared with the upper-cased local name alone, so an
                        // element of that name is dropped with its subtree at any depth.
                        if (pathOptions[cur].ContainsKey(ConfigBase.CONTEXT_SKIP)
                            && pathOptions[cur][ConfigBase.CONTEXT_SKIP].Contains(key)) 
                        {
                            log().Debug(cur + " skipping path: " + string.Join("/",path[cur].Concat(new[] { xr.LocalName.ToUpper() })));
                            xr.Skip();
                            skipped = true;
                        }
                        else
                        {
                            path[cur].Add(xr.LocalName.ToUpper());
                            var pt = string.Join("/", path[cur]);
                            if (clusterRowGrp.ContainsKey(cur)
                            && clusterRowGrp[cur].ContainsKey(pt)
                            )
                            {
                                // Reaching a mount element hands parsing to the child, whose path
                                // restarts with just this element. In the example,
                                // "ORDERS/ORDER/LINES" switches to L with path "LINES", while R
                                // keeps LINES pushed.
                                cur = clusterRowGrp[cur][pt];
                                path[cur] = new List<string>();
                                path[cur].Add(xr.LocalName.ToUpper());
                                pt = path[cur][0];
                            }
                            if (pt == refers[cur])
                            {
                                // next row
                                row[cur] = new Dictionary<string, string>();
                            }
                            if (xr.IsEmptyElement)
                            {
                                // XmlReader reports no EndElement for a self-closing element, so
                                // jumping there pops the name just pushed; a repeat element
                                // written this way is stored as a row with no values.
                                goto case XmlNodeType.EndElement;
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        // Text counts only inside an open row and below the repeat element.
                        // Example: repeat "ORDERS/ORDER" and path "ORDERS/ORDER/ITEM/ID" give
                        // column "ITEM/ID". Columns are ordered by first appearance across the
                        // group's rows, and a column repeated within one row keeps its last value.
                        if (row[cur] != null && string.Join("/", path[cur]).Length > refers[cur].Length)
                        {
                            // cut off ROOT
                            var header = string.Join("/", path[cur]).Substring(refers[cur].Length+1);
                            if (!headSet[cur].Contains(header))
                            {
                                headSet[cur].Add(header);
                            }

                            row[cur][header] = xr.Value;
                        }
                        // NEXT paths are matched against the full joined path whether or not a row
                        // is open, and the last matching text wins.
                        var value =  string.Join("/", path[cur]);
                        if (pathOptions[cur].ContainsKey(ConfigBase.CONTEXT_NEXT) 
                            && pathOptions[cur][ConfigBase.CONTEXT_NEXT].Contains(value))
                        {
                            nextGrp[cur] = xr.Value;

                        }
                        break;
                    case XmlNodeType.EndElement:
                        var pl =  string.Join("/", path[cur]);
                        // Closing the repeat element stores the row. A mounted child records its
                        // root's current row count, which is the index the still-open parent row
                        // gets when it closes: while the third ORDER is open R holds 2 rows, so
                        // its LINE rows record 2.
                        if ( pl == refers[cur])
                        {
                            // end of row
                            if (row[cur] != null)
                            {
                                if (clusters.ContainsKey(cur) && cur != clusters[cur])
                                {
                                    string rootPath = clusters[cur];
                                    refRowIdx[cur][rootPath].Add(rowsGrp[rootPath].Count);
                                }
                                rowsGrp[cur].Add(row[cur]);
                            }
                            row[cur] = null;
                        }
                        path[cur].RemoveAt(path[cur].Count - 1);
                        // An empty child path means its mount element has closed. Control returns
                        // to the root, which also pops the mount element it pushed before the
                        // hand-over.
                        if (path[cur].Count == 0
                            && clusters.ContainsKey(cur) && cur != clusters[cur])
                        {
                            cur = clusters[cur];
                            path[cur].RemoveAt(path[cur].Count - 1);
                        }
                        break;
                    // Read never stops on attribute nodes, so attribute values produce no columns.
                    case XmlNodeType.Attribute:
                    default:
                        break;
                }
            }
            // Each row becomes an array aligned with the group's final headers, with "" for
            // columns it lacked; every group gets a page even when it has no rows.
            dataCtx.SplitPages = headSet.ToDictionary(i => i.Key, i =>
            {
                var page = Activator.CreateInstance<T>();
                page.Headers = i.Value.ToArray();
                page.Rows = rowsGrp[i.Key].Select(ii => i.Value.Select(iii => ii.ContainsKey(iii) ? ii[iii] : "").ToArray()).ToArray();
                page.Next = nextGrp[i.Key];
                return page as FlatTablePage;
            }
            );

            dataCtx.RowRefIndexer = refRowIdx.ToDictionary(i => i.Key, i => i.Value.ToDictionary(ii => ii.Key, ii => ii.Value.ToArray()));

            return dataCtx;
        }

        /// <summary>
        /// Parses with one group named CONTEXT_ROOT whose repeat path is entryPath and has no SKIP
        /// or NEXT options, and returns that group's page. entryPath must look like the joined
        /// path, upper case with "/" separators and no leading slash, e.g. "ROWS/ROW".
        /// </summary>
        public T PopulateSingleTable(string xml, string entryPath)
        {
            return (T)PopulateListByTableWithSplit(new Dictionary<string, IDictionary<string, string>>()
                {
                    { 
                        ConfigBase.CONTEXT_ROOT, new Dictionary<string, string>()
                        { 
                            { ConfigBase.CONTEXT_TABLE_READER_PATH_ListRepeatFromSplitHEADER+ConfigBase.CONTEXT_ROOT, entryPath },
                        }
                    }
                }, xml).SplitPages.Single().Value;
        }

    }
}
