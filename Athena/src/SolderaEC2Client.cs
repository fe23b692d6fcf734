/*
 * Converts objects returned by AWS SDK calls into Athena ResultSet rows. AddRow flattens each
 * object's properties by reflection into slash-separated path keys, builds column metadata once
 * per object type, and skips rows that fail nullability or type checks. When output columns are
 * given, Populate gathers the rows into a staging set, and RefactorResultSet rewrites them into
 * the requested layout. In that step PopulateValue evaluates each column's Source, which is either
 * "|"-separated alternative paths or a "P=" function such as a constant, a running count or a zone
 * prefix. Static caches keyed by type, source text or value persist across calls and are each
 * guarded by a lock. An instance wraps an Ec2ApiConnection behind ISolderaAWSClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.Athena;
using Amazon.Athena.Model;
using System.ComponentModel;
using System.Collections;

namespace Athena
{
    /// <summary>
    /// All row-conversion members are static and independent of the wrapped connection; the
    /// instance only exposes and closes the connection's EC2 client.
    /// </summary>
    public class SolderaEC2Client : ISolderaAWSClient
    {
        protected Ec2ApiConnection _Ec2ApiConnection;

        /// <summary>
        /// Maps each column Source string to its split form, {header, body}, for the life of the
        /// process.
        /// </summary>
        private static readonly Dictionary<string, string[]> FUNC_CacheMethod = new Dictionary<string, string[]>();
        /// <summary>
        /// Gives each distinct looked-up value a 1-based sequence number shared by every column and
        /// every query in the process.
        /// </summary>
        private static readonly Dictionary<string, string> FUNC_CountValues = new Dictionary<string, string>();
        /// <summary>
        /// Caches the zone-derived result for each distinct input value.
        /// </summary>
        private static readonly Dictionary<string, string> FUNC_Zone_GROUP_LAST_NUMBER = new Dictionary<string, string>();

        /// <summary>
        /// With no columns, rows go straight into re, whose metadata comes from the first object's
        /// type. With columns, rst stages the raw flattened rows and re receives the remapped
        /// result. A non-empty result needs non-null columns, because AddRow enumerates
        /// columns.Keys.
        /// </summary>
        public static ResultSet Populate(IEnumerable result, IDictionary<string, SolderaColumn> columns, string commandSource)
        {
            var re = new ResultSet();
            ResultSet rst = (0 < columns.Count) ? new ResultSet() : re;
            foreach (object obj in result)
            {
                AddRow(rst, obj, columns, commandSource);
            }

            if (rst != re)
            {
                RefactorResultSet(rst, re, columns, commandSource);
            }

            return re;
        }

        public static void RefactorResultSet(ResultSet source
                                            , ResultSet fresh
                                            , IDictionary<string, SolderaColumn> columns
                                            , string commandSource)
        {
            // Output columns follow the enumeration order of columns.Keys, and every output row is
            // built in this same order.
            fresh.ResultSetMetadata = new Amazon.Athena.Model.ResultSetMetadata();
            fresh.ResultSetMetadata.ColumnInfo.AddRange(columns.Keys.ToArray().Select(i => new ColumnInfo() { Name = i }));

            // Returning after the metadata is set still gives an empty source the requested column
            // headers.
            if (source.Rows.Count == 0)
            {
                return;
            }
            int index = 0;
            // Maps each staged column name to its position; the captured counter advances once for
            // each column as ToDictionary enumerates them.
            Dictionary<string, int> ordinals = source.ResultSetMetadata.ColumnInfo.ToDictionary(i => i.Name, i => index++);
            // Collects the plain sources none of whose "|" alternatives exist among the staged
            // columns; these are only warned about, and their cells become "".
            string[] keys = columns.Values.Select(i => i.Source).Where(i => !string.IsNullOrEmpty(i) && !i.StartsWith("P=") && !i.Split('|').Any(ii => ordinals.ContainsKey(ii))).ToArray();
            if (0 < keys.Length)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Warn("Key(s) not found in ordinals from \r\n " + commandSource + ". \r\n empty value will be populated for non mapping fields: " + string.Join(",", keys) + ". \r\n ordinals:" + string.Join(",", ordinals.Keys) + ". \r\n and check the AWS API connection for detail");
            }

            foreach (Row row in source.Rows)
            {
                // Columns with an empty Source always yield "", and all others are evaluated by
                // PopulateValue against this row.
                var values = columns.ToDictionary(
                                            i => i.Key
                                            , i => string.IsNullOrEmpty(i.Value.Source) ? "" :
                                            PopulateValue(i.Value, ordinals, row)
                                            );

                fresh.Rows.Add(new Row()
                {
                    Data = fresh.ResultSetMetadata.ColumnInfo.Select(i => new Datum() { VarCharValue = values[i.Name] }).ToList()
                });
            }
        }
        /// <summary>
        /// Resolves one cell. The ordinal helper takes the first "|" alternative that is a staged
        /// column, even if its value is empty. For example, "/A|/B" with only "/B" staged returns
        /// the "/B" cell, and with neither staged it returns "".
        /// </summary>
        private static string PopulateValue(SolderaColumn column, Dictionary<string, int> ordinals, Row row)
        {
            Func<string, string> ordinal = delegate (string text)
            {
                return text.Split('|').Where(ii => ordinals.ContainsKey(ii)).Select(ii => row.Data[ordinals[ii]].VarCharValue).FirstOrDefault() ?? "";
            };

            // Rebuilt on every call; the lambdas capture this row through ordinal.
            Dictionary<string, Func<string, string>> specialFuncs = new Dictionary<string, Func<string, string>>()
            {
               
                {"P=CONST=",(body) =>
                    {
                        // "P=CONST=abc" yields "abc" for every row without reading the object.
                        return body;                        
                    }
                },
                {"P=COUNT=",(body) =>
                    {
                        // The resolved value, not the row, is numbered, so values "a", "b", "a"
                        // give "1", "2", "1"; an empty value is numbered too.
                        string key = ordinal(body);
                        lock (FUNC_CountValues)
                        {
                            if (!FUNC_CountValues.ContainsKey(key))
                            {
                                FUNC_CountValues.Add(key, (FUNC_CountValues.Count + 1).ToString());
                            }
                            return FUNC_CountValues[key];
                        }
                    }
                },
                {"P=Zone=GROUP_LAST_NUMBER=",(body) => {
                        // Empty values bypass the cache and yield "".
                        string key= ordinal(body);
                        if (string.IsNullOrEmpty(key))
                        {
                            return "";
                        }
                        lock (FUNC_Zone_GROUP_LAST_NUMBER)
                        {
                            if (!FUNC_Zone_GROUP_LAST_NUMBER.ContainsKey(key))
                            {
                                // Splitting drops empty tokens, so input made only of dashes has
                                // no tokens and maps to itself.
                                string[] tokens = key.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                if (tokens.Length == 0)
                                {
                                    FUNC_Zone_GROUP_LAST_NUMBER.Add(key, key);
                                }
                                else
                                {
                                    // Keeps only the leading digits of the last token:
                                    // "us-east-1a" gives tokens us, east, 1a, then "1", so the
                                    // result is "us-east-1". For "abc-def" the digits are empty,
                                    // so the result is "abc-".
                                    string last = tokens.Last();
                                    string number = "";
                                    foreach (char c in last)
                                    {
                                        if ('9' < c || c < '0')
                                        {
                                            break;
                                        }
                                        number = number + c;
                                    }
                                    FUNC_Zone_GROUP_LAST_NUMBER.Add(key, string.Join("-", tokens.Take(tokens.Length - 1).Concat(new string[] { number })));
                                }
                            }
                            return FUNC_Zone_GROUP_LAST_NUMBER[key];
                        }
                    }
                } 
            };

            // Plain paths have an empty header and fall through to ordinal on the whole source. A
            // "P=" header that is not in the table also falls through, using the text after its
            // last "=".
            string[] track = CacheMethod(column.Source);
            string key = track[0];
            string body = track[1];
            if (!specialFuncs.ContainsKey(key))
            {
                return ordinal(body);
            }

            return specialFuncs[key](body);
        }
        private static string[] CacheMethod(string column)
        {
            lock (FUNC_CacheMethod)
            {
                if (!FUNC_CacheMethod.ContainsKey(column))
                {
                    // The header runs up to and including the last "=", so "P=COUNT=/X" splits
                    // into "P=COUNT=" and "/X"; a body that itself contains "=" moves the split
                    // point.
                    string keyHeader = column.StartsWith("P=") ? column.Substring(0, column.LastIndexOf("=") + "=".Length) : "";
                    string body = column.StartsWith("P=") ? column.Substring(keyHeader.Length) : column; // remove the keyheader
                    FUNC_CacheMethod.Add(column, new string[] { keyHeader, body });
                }
                return FUNC_CacheMethod[column];
            }
        }

        /// <summary>
        /// Metadata is fixed by the first object of each CLR type. Later calls for that type reuse
        /// it whatever columns they pass, and result sets receive this same instance.
        /// </summary>
        public static readonly Dictionary<Type, ResultSetMetadata> metadataMap = new Dictionary<Type, ResultSetMetadata>();


        /// <summary>
        /// Flattens one object, ensures metadata for its type, applies the skip checks, and appends
        /// a row whose cells follow rs's metadata order.
        /// </summary>
        public static void AddRow(ResultSet rs, object obj, IDictionary<string, SolderaColumn> columns, string commandSource)
        {
            var descriptors = GetDescriptors(obj);
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (var descriptor in descriptors)
            {
                // The empty root makes top-level keys look like "/Name" and nested ones like
                // "/Parent/Child".
                Populate(obj, "", descriptor, map);
            }

            ResultSetMetadata metadata = null;
            lock (metadataMap)
            {
                if (!metadataMap.ContainsKey(obj.GetType()))
                {
                    // Without requested columns, every flattened key of the first object becomes a
                    // column.
                    var keys = map.Keys.ToArray();

                    // reduce the columns that we need to create.
                    if ((columns != null) && (0 < columns.Count))
                    {
                        // With columns, the staged columns are the distinct "|" alternatives of
                        // all column bodies, so constant bodies also appear as column names.
                        keys = columns.Values.SelectMany(i =>
                        {
                            string[] track = CacheMethod(i.Source);
                            string body = track[1];
                            return body.Split('|');
                        }).Distinct().ToArray();
                    }

                    metadataMap.Add(obj.GetType(), new ResultSetMetadata()
                    {
                        ColumnInfo = keys.Select(k =>
                        {
                            return new ColumnInfo() { Name = k };
                        }).ToList()
                    });
                }
                metadata = metadataMap[obj.GetType()];
            }

            // A row is skipped when a non-nullable column resolves to an empty value, or when a
            // column whose Source is an exact flattened key fails conversion to its DataType.
            bool skip = false;
            foreach (string key in columns.Keys)
            {
                SolderaColumn column = columns[key];
                if (!column.Nullable)
                {
                    // Non-nullable columns read their body as PopulateValue does: the first "|"
                    // alternative among the metadata columns, or the body itself for "P=CONST=".
                    string[] track = CacheMethod(column.Source);
                    string path = track[1].Split('|').FirstOrDefault(ii => metadata.ColumnInfo.Any(c => c.Name == ii)) ?? "";
                    // For Source "/A|/B" with both in metadata and "/A" empty, path is "/A" and
                    // the row is skipped even if "/B" has a value, matching which cell
                    // PopulateValue would read.
                    if (string.IsNullOrEmpty(track[0] == "P=CONST=" ? track[1] : map.ContainsKey(path) ? map[path] : ""))
                    {
                        skip = true;
                        SOLDERALog.SOLDERALogger.DEFAULT.Debug("row is skipped read as Nullable " + column.Name + " is detected with empty value.\r\n" + commandSource);
                        break;
                    }
                }

                // Only Sources that equal a flattened key are type-checked; multi-alternative and
                // "P=" sources are never converted here.
                if (map.ContainsKey(column.Source))
                {
                    if (!column.DataType.IsEquivalentTo(typeof(object)) && !column.DataType.IsEquivalentTo(typeof(string)))
                    {
                        try
                        {
                            // Conversion runs from the string form, and object or string column
                            // types are exempt. The converted value is not kept; a failure marks
                            // the row for skipping.
                            var val = TypeDescriptor.GetConverter(column.DataType).ConvertFrom(map[column.Source]);
                        }
                        catch (Exception e)
                        {
                            skip = true;
                            SOLDERALog.SOLDERALogger.DEFAULT.Debug("row is skipped read as DataType " + column.DataType + " of " + column.Name + " in value of " + map[column.Source] + " is detected with convert error.\r\n" + commandSource, e);
                            break;
                        }
                    }
                }
            }

            // ResultsetMetaData will be added regardless whether a row is skipped or not
            if (rs.ResultSetMetadata == null)
            {
                // Set only by the first call for this result set, so later rows use that first
                // metadata even if they come from another type.
                rs.ResultSetMetadata = metadata;
            }

            if (skip)
            {
                return;
            }

            // add a Row
            Row row = new Row();
            rs.Rows.Add(row);

            // Columns the flattened object lacks, such as unused alternatives, get "".
            row.Data = rs.ResultSetMetadata.ColumnInfo.Select(c =>
            {
                return new Datum()
                {
                    VarCharValue = (map.ContainsKey(c.Name)) ? map[c.Name] : ""
                };
            }).ToList();
        }

        /// <summary>
        /// Recursively adds one property to map under root + "/" + name. Null values become "", and
        /// leaf types become their ToString(). Collections get summary keys plus indexed entries,
        /// and other values recurse into child properties. Duplicate keys would make map.Add throw.
        /// </summary>
        private static void Populate(object obj, string root, PropertyDescriptor descriptor, Dictionary<string, string> map)
        {
            object value = descriptor.GetValue(obj);
            string key = (root + "/" + descriptor.Name);
            if (value == null)
            {
                map.Add(key, "");
                return;
            }

            if (IsPrint(descriptor))
            {
                // Strings are caught here as leaves before the IEnumerable branch, so they are
                // never split into characters.
                map.Add(key, value.ToString());
                return;
            }

            if (value is IEnumerable)
            {
                IEnumerable<object> enumerables = ((IEnumerable)value).Cast<object>();
                // OBJFLAT joins each item's leaf properties as "Name=value" with "|" and separates
                // items with ","; an item with Key=a and Value=1 contributes "Key=a|Value=1".
                map.Add(key + "/OBJFLAT", string.Join(",", enumerables.Select(v =>
                {
                    var descriptors = GetDescriptors(v);
                    return string.Join("|", descriptors.Where(p => IsPrint(p)).Select(p =>
                     {
                         return p.Name + "=" + (p.GetValue(v) ?? "").ToString();
                     }).ToArray());
                }).ToArray()));

                // VALFLAT has the same shape without names and drops empty values, so that item
                // contributes "a|1".
                map.Add(key + "/VALFLAT", string.Join(",", enumerables.Select(v =>
                {
                    var descriptors = GetDescriptors(v);

                    return string.Join("|", descriptors.Where(p => IsPrint(p)).Select(p =>
                    {
                        return (p.GetValue(v) ?? "").ToString();
                    }).Where(s => !string.IsNullOrEmpty(s)).ToArray());
                }).ToArray()));

                var index = 0;
                foreach (object row in enumerables)
                {
                    var descriptors = GetDescriptors(row);
                    foreach (var descriptor1 in descriptors)
                    {
                        // Item properties are keyed with their zero-based position, for example
                        // "/Tags/0/Key".
                        Populate(row, key + "/" + index, descriptor1, map);
                    }
                    index++;
                }

                return;
            }

            // Non-leaf, non-collection values expand through the descriptor's child properties,
            // producing keys under this property's path.
            foreach (PropertyDescriptor childDescriptor in descriptor.GetChildProperties().Cast<PropertyDescriptor>())
            {
                Populate(value, key, childDescriptor, map);
            }
        }

        /// <summary>
        /// Enums, primitives, string, DateTime and TimeSpan are leaves; decimal and nullable types
        /// are not primitive, so they take the composite path.
        /// </summary>
        private static bool IsPrint(PropertyDescriptor descriptor)
        {
            return descriptor.PropertyType.IsEnum ||
                              descriptor.PropertyType.IsPrimitive ||
                              descriptor.PropertyType.IsEquivalentTo(typeof(string)) ||
                              descriptor.PropertyType.IsEquivalentTo(typeof(DateTime)) ||
                              descriptor.PropertyType.IsEquivalentTo(typeof(TimeSpan));
        }

        /// <summary>
        /// Caches property descriptors by runtime type, even though they are first read from an
        /// instance.
        /// </summary>
        private static Dictionary<Type, PropertyDescriptorCollection> descriptorsMap = new Dictionary<Type, PropertyDescriptorCollection>();


        private static PropertyDescriptor[] GetDescriptors(object obj)
        {
            lock (descriptorsMap)
            {
                PropertyDescriptorCollection collection = null;
                if (descriptorsMap.ContainsKey(obj.GetType()))
                {
                    collection = descriptorsMap[obj.GetType()];
                }
                if (collection == null)
                {
                    collection = TypeDescriptor.GetProperties(obj);
                    descriptorsMap.Add(obj.GetType(), collection);
                }

                // A fresh array is returned on each call, so callers cannot alter the cached
                // collection.
                return collection.Cast<PropertyDescriptor>().ToArray();
            }
        }

        public Ec2ApiConnection Ec2ApiConnection
        {
            get
            {
                return _Ec2ApiConnection;
            }
        }

        public SolderaDescribeConnection GetDescribeConnection()
        {
            return _Ec2ApiConnection;
        }



        public string DisplayName { get; set; }
        /// <summary>
        /// Exposed as object, so callers must cast to reach the EC2 client API.
        /// </summary>
        public object AmazonClient
        {
            get
            {
                return _Ec2ApiConnection.AmazonEC2Client;
            }
        }
        public SolderaEC2Client(Ec2ApiConnection _Ec2ApiConnection)
        {
            this._Ec2ApiConnection = _Ec2ApiConnection;
        }

        ResultSet ISolderaAWSClient.GetQueryResults(string queryExecutionId)
        {
            throw new NotImplementedException();
        }

        GetQueryResultsResponse ISolderaAWSClient.GetQueryResultsResponse(GetQueryResultsRequest getQueryResultsRequest)
        {
            throw new NotImplementedException();
        }

        GetQueryResultsResponse ISolderaAWSClient.GetQueryResultsResponse(string queryExecutionId)
        {
            throw new NotImplementedException();
        }

        string ISolderaAWSClient.GetQueryResultToken(string queryExecutionId)
        {
            throw new NotImplementedException();
        }

        string ISolderaAWSClient.SubmitAWSQuery(string query)
        {
            throw new NotImplementedException();
        }

        void ISolderaAWSClient.WaitForQueryToComplete(string queryExecutionId, int sleepTimeInMs)
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            // Disposes the client held by the connection, so anything else sharing that
            // Ec2ApiConnection loses its client too.
            _Ec2ApiConnection.AmazonEC2Client.Dispose();
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("AmazonEC2Client closed");
        }

    }
}
