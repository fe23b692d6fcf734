/*
 * Builds the lookup tables that drive a per-table output pipeline from two table-cluster configs:
 * an instance config of master tables and a sample config whose tables name a master through
 * ShadowCopy (here called typeness tables). Most helpers return dictionaries keyed by table name.
 * Some fill caller-owned dictionaries, and a few rename tables in place. The int-keyed per-field
 * maps use a field's position among the fields with a non-empty Desire, so every such map for one
 * table lines up index by index. EmitFromConfigInstance renames each instance table to a generated
 * "MAP{n}_{name}" and records the generated-to-original mapping, and
 * FactorTableTypenessMapGenByInherit needs that mapping to already exist. Nearly every step locks
 * its input objects, and the dictionary builders throw on duplicate keys.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using System.Net.Http;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider
{
    /// <summary>
    /// Stateless helpers. All shared state lives in the configs and dictionaries the callers pass
    /// in and lock.
    /// </summary>
    public static class DataflowGateHelper
    {
        /// <summary>
        /// Drops null entries and tables with a non-empty ShadowCopy from the instance config,
        /// leaving only master tables.
        /// </summary>
        public static void RefineTableClusterConfigForInstWithTableName(TableClusterConfig instTableClusterConfig)
        {
            /**
             * filter out shadow copy.
             */
            lock (instTableClusterConfig)
            {
                // Assigns a new list rather than removing in place, so anyone still holding the
                // old Tables list keeps seeing the unfiltered entries.
                instTableClusterConfig.Tables = instTableClusterConfig
                    .Tables
                    .Where(table => null != table && string.IsNullOrEmpty(table.ShadowCopy))
                    .ToList();
            }
        }

        /// <summary>
        /// Adds to additionShapeChildMap, for each AdditionChildOfShape value found on any field,
        /// the distinct Source values of the fields that name it. Lists already in the map are
        /// extended, not replaced.
        /// </summary>
        public static void EmitAddiShapeChildFromInstTableClusterConfig(IDictionary<String, IList<string>> additionShapeChildMap, TableClusterConfig instTableClusterConfig)
        {
            lock (additionShapeChildMap)
            {
                lock (instTableClusterConfig)
                {
                    // All with a lambda that always returns true is used only to force
                    // enumeration, so every group is visited.
                    instTableClusterConfig
                        .Tables
                        .SelectMany<TableMapConfig, FieldMapConfig>(table => table.Fields)
                        .Where<FieldMapConfig>(field => !string.IsNullOrEmpty(field.AdditionChildOfShape))
                        .GroupBy(field => field.AdditionChildOfShape)
                        .All(grp =>
                        {
                            // Example: fields (Source x, child of P), (Source y, child of P),
                            // (Source x, child of P) leave map[P] = [x, y].
                            string groupShape = grp.Key;
                            /**
                             * We initialize child shape list for grouped additional shape.
                             */
                            {
                                // Locking the map again on the same thread does not block, because
                                // C# lock is re-entrant. The key is added with an empty list only
                                // when it is absent.
                                lock (additionShapeChildMap)
                                {
                                    if (!additionShapeChildMap.ContainsKey(groupShape))
                                    {
                                        additionShapeChildMap.Add(groupShape, new List<string>());
                                    }
                                }
                            }

                            /**
                             * We would only add different shape once.
                             */
                            IList<string> groupValues = additionShapeChildMap[groupShape];
                            // The Where is lazy, so each Source is checked against the list after
                            // earlier ones from the same group were added. This is why a repeated
                            // Source inside one group is added only once.
                            lock (groupValues)
                            {
                                // A null Source passes the Contains check the first time and is
                                // added like any other value.
                                grp
                                    .Select(field => field.Source)
                                    .Where(child => !groupValues.Contains(child))
                                    .All(child => { groupValues.Add(child); return true; });
                            }

                            // Returning true keeps the outer All iterating to the last group.
                            return true;
                        })
                        ;
                }
            }
        }

        /// <summary>
        /// Returns each table name once, so instance tables that share a name count as one group.
        /// </summary>
        public static string[] FactorInstTableNameDistinctSample(TableClusterConfig instTableClusterConfig)
        {
            string[] instTableNameDistinctSample;
            lock (instTableClusterConfig)
            {
                /**
                 * Only judge table name with config with no generic way.
                 *   Generated config would apply same arguments.
                 */
                instTableNameDistinctSample = instTableClusterConfig
                    .Tables
                    .Select(table => table.Name)
                    .Distinct()
                    .ToArray();
            }
            return instTableNameDistinctSample;
        }

        /// <summary>
        /// Keeps only fields with a non-empty Desire, in their original order. A field's position
        /// in this result is the int index used by the per-field maps below.
        /// </summary>
        public static FieldMapConfig[] GetValidOutputFields(FieldMapConfig[] fieldConfigs)
        {
            // Example: Desire values ["a", "", "b"] give two fields, where "a" is index 0 and "b"
            // is index 1.
            return fieldConfigs.Where(field => !string.IsNullOrEmpty(field.Desire)).ToArray();
        }

        /// <summary>
        /// Maps each RowInit field's Source to its DefaultValue. Unlike the int-keyed overload,
        /// nothing is filtered by Desire, and a null or repeated Source makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, string> FactorDefaultValueMap(TableMapConfig tableConfig)
        {
            FieldMapConfig[] tableFieldConfigs;
            lock (tableConfig)
            {
                // Copies RowInit to an array under the table lock so the dictionary is built from
                // a snapshot.
                tableFieldConfigs = tableConfig.RowInit.ToArray();
            }
            lock (tableFieldConfigs)
            {
                /**
                 * @see BDNABEDS.StreamAdapter.BpOutputFormatter.ConfigToStatement convert fields to using int as index without reference.
                 */
                return tableFieldConfigs.ToDictionary(i => i.Source, i => i.DefaultValue);
            }
        }

        /// <summary>
        /// Maps each output-field index to its default value, replacing a default that appears as a
        /// key in enviVarValueMap with that entry's value.
        /// </summary>
        public static Dictionary<int, string> FactorDefaultValueMap(TableMapConfig tableConfig, IDictionary<string, string> enviVarValueMap)
        {
            FieldMapConfig[] tableFieldConfigs;
            lock (tableConfig)
            {
                // Indexes come from GetValidOutputFields, so they match FactorIsRequiredMap and
                // FactorDestMaxLengthMap for the same table.
                tableFieldConfigs = GetValidOutputFields(tableConfig.Fields.ToArray());
            }

            lock (tableFieldConfigs)
            {
                lock (enviVarValueMap)
                {
                    /**
                    * @see BDNABEDS.StreamAdapter.BpOutputFormatter.ConfigToStatement convert fields to using int as index without reference.
                    */
                    return tableFieldConfigs.Select((field, i) => new Tuple<int, string>(i, field.DefaultValue))
                        .ToDictionary(
                            p => p.Item1,
                            p =>
                            {
                                /**
                                 * Default Value might configured as `env$EnviVar` which;
                                 *   is mapped as value within `PuzzleBoxShapeSourceAmqb.EnviVarValueMap`
                                 */
                                string value = p.Item2;
                                // A null default is kept as null, because the null check guards
                                // the dictionary lookup. A default with no matching key is kept
                                // unchanged.
                                if (value != null && enviVarValueMap.ContainsKey(value))
                                {
                                    value = enviVarValueMap[value];
                                }

                                return value;
                            }
                        );
                }
            }
        }

        /// <summary>
        /// Maps each output-field index to IsRequired. Example: Desire ["a", "", "b"] with
        /// IsRequired [true, true, false] gives {0: true, 1: false}.
        /// </summary>
        public static Dictionary<int, bool> FactorIsRequiredMap(TableMapConfig tableConfig)
        {
            FieldMapConfig[] tableFieldConfigs;
            lock (tableConfig)
            {
                tableFieldConfigs = GetValidOutputFields(tableConfig.Fields.ToArray());
            }
            lock (tableFieldConfigs)
            {
                /**
                 * @see BDNABEDS.StreamAdapter.BpOutputFormatter.ConfigToStatement convert fields to using int as index without reference.
                 */
                return tableFieldConfigs
                    .Select((field, i) => new Tuple<int, bool>(i, field.IsRequired))
                    .ToDictionary(p => p.Item1, p => p.Item2);
            }
        }

        /**
         * seems like force convert element to not nullable.
         */
        public static int[] FactorSkipAndRequiredShapes(TableMapConfig tableConfig)
        {
            // Returns the ShadowIndex of fields that GetValidOutputFields excludes (empty Desire)
            // but that are still required. Fields without a ShadowIndex are left out. Example: a
            // field with Desire "", IsRequired true and ShadowIndex 4 contributes 4.
            return tableConfig
                    .Fields
                    .Where(field => string.IsNullOrEmpty(field.Desire) && field.IsRequired && field.ShadowIndex.HasValue)
                    .Select(field => field.ShadowIndex.Value)
                    .ToArray()
                    ;
        }

        /// <summary>
        /// Maps each output-field index to DestMaxLength, keeping null for fields without a limit.
        /// </summary>
        public static Dictionary<int, int?> FactorDestMaxLengthMap(TableMapConfig tableConfig)
        {
            FieldMapConfig[] tableFieldConfigs;
            lock (tableConfig)
            {
                tableFieldConfigs = GetValidOutputFields(tableConfig.Fields.ToArray());
            }
            lock (tableFieldConfigs)
            {
                /**
                 * @see BDNABEDS.StreamAdapter.BpOutputFormatter.ConfigToStatement convert fields to using int as index without reference.
                 */
                return tableFieldConfigs
                    .Select((field, i) => new Tuple<int, int?>(i, field.DestMaxLength))
                    .ToDictionary(p => p.Item1, p => p.Item2);
            }
        }

        /// <summary>
        /// For each distinct instance name, it finds the sample tables whose ShadowCopy equals that
        /// name and stores their per-field maps under each sample table's own name.
        /// tableTypenessMap receives name to those tables, and the array may be empty.
        /// </summary>
        public static void EmitFromConfigSample(string[] instTableNameDistinctSample, TableClusterConfig sampleTableClusterConfig, IDictionary<string, string> enviVarValueMap, IDictionary<String, IDictionary<int, String>> fieldDefaultValueMap, IDictionary<String, IDictionary<int, bool>> fieldIsRequiredMap, IDictionary<String, int[]> fieldSkipAndRequiredMap, IDictionary<String, IDictionary<int, int?>> fieldDestMaxLengthMap, IDictionary<string, TableMapConfig[]> tableTypenessMap)
        {
            lock (instTableNameDistinctSample)
            {
                instTableNameDistinctSample
                    .All(table =>
                    {
                        TableMapConfig[] typenessTables;
                        lock (sampleTableClusterConfig)
                        {
                            // Matching uses the instance name before any MAP renaming, so this
                            // must run while the instance tables still carry their configured
                            // names.
                            typenessTables = sampleTableClusterConfig.Tables.Where(t => t.ShadowCopy == table).ToArray();
                        }
                        /**
                         * prepare fieldDefaultValueMap and fieldIsRequiredMap;
                         */
                        lock (fieldDefaultValueMap)
                        {
                            lock (fieldIsRequiredMap)
                            {
                                lock (fieldDestMaxLengthMap)
                                {
                                    // Dictionary.Add throws if two sample tables share a Name or
                                    // if the same map is filled twice, so each sample table name
                                    // must be unique across the cluster.
                                    foreach (TableMapConfig typenessTable in typenessTables)
                                    {
                                        fieldDefaultValueMap.Add(typenessTable.Name, FactorDefaultValueMap(typenessTable, enviVarValueMap));
                                        fieldIsRequiredMap.Add(typenessTable.Name, FactorIsRequiredMap(typenessTable));
                                        fieldSkipAndRequiredMap.Add(typenessTable.Name, FactorSkipAndRequiredShapes(typenessTable));
                                        fieldDestMaxLengthMap.Add(typenessTable.Name, FactorDestMaxLengthMap(typenessTable));
                                    }
                                }
                            }
                        }
                        /**
                         * Prepare tableTypenessMap for output.
                         */
                        lock (tableTypenessMap)
                        {
                            // Every distinct name gets an entry, even when no sample table points
                            // at it.
                            tableTypenessMap.Add(table, typenessTables);
                        }
                        return true;
                    });
            }
        }

        /// <summary>
        /// Starts a zero counter per distinct name. EmitFromConfigInstance reads and bumps these to
        /// number the generated names.
        /// </summary>
        public static IDictionary<string, int> FactorGroupGenCounterMap(string[] instTableNameDistinctSample)
        {
            IDictionary<string, int> groupGenCounterMap;
            lock (instTableNameDistinctSample)
            {
                // A repeated name would make ToDictionary throw, so the input is expected to be
                // the distinct sample.
                groupGenCounterMap = instTableNameDistinctSample.ToDictionary(name => name, name => 0);
            }

            return groupGenCounterMap;
        }

        /// <summary>
        /// Indexes tables by their current Name. Names must be unique at call time, for example
        /// after EmitFromConfigInstance has renamed them.
        /// </summary>
        public static IDictionary<string, TableMapConfig> FactorMasterTableMap(TableClusterConfig instTableClusterConfig)
        {
            IDictionary<string, TableMapConfig> masterTableMap;

            lock (instTableClusterConfig)
            {
                // ToDictionary throws on a repeated name instead of keeping one of them.
                masterTableMap = instTableClusterConfig.Tables.ToDictionary(t => t.Name, t => t);
            }

            return masterTableMap;
        }

        /// <summary>
        /// Numbers URIs by position. Example: ["u1", "u2"] gives {u1: 0, u2: 1}.
        /// </summary>
        public static IDictionary<String, int> FactorUriIndexMap(string[] baseURIs)
        {
            int uriCounterRef = 0;
            IDictionary<String, int> dict;
            lock (baseURIs)
            {
                // The counter advances inside the value selector, once per element in order. A
                // repeated URI makes ToDictionary throw after its index was already consumed.
                dict = baseURIs.ToDictionary(uri => uri, uri => uriCounterRef++);
            }
            return dict;
        }

        /// <summary>
        /// Maps table names to their ordered Desire headers, covering the first instance table of
        /// each distinct name plus every typeness table.
        /// </summary>
        public static IDictionary<string, string[]> FactorOutputHeadersMap(string[] sampleTableNameDistinct, TableClusterConfig instTableClusterConfig, Dictionary<string, TableMapConfig[]> tableTypenessMap)
        {
            lock (sampleTableNameDistinct)
            {
                lock (instTableClusterConfig)
                {
                    lock (tableTypenessMap)
                    {
                        // First throws if a name has no instance table. ToDictionary throws if a
                        // typeness table name equals a master name or another typeness name.
                        IDictionary<string, string[]> outputHeadersMap = sampleTableNameDistinct
                            .Select(name => instTableClusterConfig.Tables.First(table => table.Name == name))
                            .Concat(tableTypenessMap.Values.SelectMany(t => t))
                            .ToDictionary(table => table.Name, table =>
                                {
                                    string[] outputHeaders;
                                    lock (table)
                                    {
                                        outputHeaders = GetValidOutputFields(table.Fields.ToArray()).Select(field => field.Desire).ToArray();
                                    }
                                    return outputHeaders;
                                }
                            );

                        return outputHeadersMap;
                    }
                }
            }
        }

        /// <summary>
        /// Requires every instance table to produce exactly the headers recorded for its name.
        /// Order matters because SequenceEqual is used, so same-named tables must list the same
        /// Desire values in the same order.
        /// </summary>
        public static void VerifyInstTableConfigOfGroup(TableClusterConfig instTableClusterConfig, IDictionary<string, string[]> outputHeadersMap)
        {
            lock (instTableClusterConfig)
            {
                instTableClusterConfig.Tables.All(table =>
                {
                    // The indexer throws KeyNotFoundException if a table name is missing from
                    // outputHeadersMap, so this must use names from before renaming.
                    if (!outputHeadersMap[table.Name].SequenceEqual(GetValidOutputFields(table.Fields.ToArray()).Select(field => field.Desire)))
                    {
                        throw new ArgumentException("fields should be same for tables that with same name");
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Gives each instance table a unique generated name, stores its per-field maps under that
        /// name, renames the table in place and returns generated name to original name.
        /// </summary>
        public static IDictionary<string, string> EmitFromConfigInstance(Dictionary<string, IDictionary<int, string>> fieldDefaultValueMap, 
            IDictionary<String, IDictionary<int, bool>> fieldIsRequiredMap, 
            IDictionary<String, int[]> fieldSkipAndRequiredMap,
            IDictionary<String, IDictionary<int, int?>> fieldDestMaxLengthMap,
            TableClusterConfig instTableClusterConfig, 
            IDictionary<string, int> groupGenCounterMap, 
            IDictionary<string, string> enviVarValueMap)
        {
            Dictionary<string, string> masterTableGroupNameMap = new Dictionary<string, string>();

            lock (groupGenCounterMap)
            {
                lock (instTableClusterConfig)
                {
                    lock (enviVarValueMap)
                    {
                        lock (fieldDefaultValueMap)
                        {
                            lock (fieldIsRequiredMap)
                            {
                                lock (fieldSkipAndRequiredMap)
                                {
                                    lock (fieldDestMaxLengthMap)
                                    {
                                        lock (masterTableGroupNameMap)
                                        {
                                            instTableClusterConfig
                                                .Tables
                                                .All(tableConfig =>
                                                {
                                                    // The original name must exist in
                                                    // groupGenCounterMap, otherwise the indexer below
                                                    // throws.
                                                    string name = tableConfig.Name;
                                                    // Earlier tables with this name were already
                                                    // renamed, so First finds the table currently being
                                                    // processed.
                                                    TableMapConfig table = instTableClusterConfig.Tables.First(t => t.Name == name);
                                                    var mapIndex = groupGenCounterMap[name];
                                                    groupGenCounterMap[name] = mapIndex + 1;

                                                    // Example: tables orders, orders, users with
                                                    // counters at 0 become MAP0_orders, MAP1_orders and
                                                    // MAP0_users, and the counters end at orders 2 and
                                                    // users 1.
                                                    string genName = string.Format("MAP{0}_{1}", mapIndex, name);

                                                    // Add throws if the generated name is already
                                                    // present, for example when this runs twice with
                                                    // counters reset.
                                                    fieldDefaultValueMap.Add(genName, FactorDefaultValueMap(tableConfig, enviVarValueMap));
                                                    fieldIsRequiredMap.Add(genName, FactorIsRequiredMap(tableConfig));
                                                    fieldSkipAndRequiredMap.Add(genName, FactorSkipAndRequiredShapes(tableConfig));
                                                    fieldDestMaxLengthMap.Add(genName, FactorDestMaxLengthMap(tableConfig));
                                                    /**
                                                     * All debezium kafka table config loaded would customed.
                                                     */
                                                    table.Name = genName;

                                                    // This reverse mapping is what later steps use to go
                                                    // from a generated name back to its group and
                                                    // typeness tables.
                                                    masterTableGroupNameMap.Add(genName, name);

                                                    return true;
                                                });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return masterTableGroupNameMap;
        }
        
        /**
         * Generated Map 
         */
        public static IDictionary<string, TableMapConfig[]> FactorTableTypenessMapGenByInherit(TableClusterConfig instTableClusterConfig, Dictionary<string, TableMapConfig[]> tableTypenessMap, IDictionary<string, string> masterTableGroupNameMap)
        {

            IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit;
            lock (instTableClusterConfig)
            {
                lock (tableTypenessMap)
                {

                    // Must run after EmitFromConfigInstance, because each table's Name is looked
                    // up in masterTableGroupNameMap to reach its original name in
                    // tableTypenessMap. The result maps each generated name to that group's
                    // typeness tables, with sources inherited from the instance table.
                    tableTypenessMapGenByInherit = instTableClusterConfig
                        .Tables
                        .ToDictionary(t => t.Name, t =>
                        {
                            lock (tableTypenessMap[masterTableGroupNameMap[t.Name]])
                            {
                                return tableTypenessMap[masterTableGroupNameMap[t.Name]]
                                    .Select(typeness =>
                                        {
                                            lock (typeness)
                                            {

                                                int fieldCounter = typeness.Fields.Count;
                                                if (fieldCounter != 0 && fieldCounter != typeness.Fields.Count)
                                                {
                                                    throw new ArgumentException("Auto Generate Field should config with the same way.");
                                                }

                                                // A typeness table with no fields is reused as is.
                                                // Otherwise a new table is built with the same Name
                                                // and IsSkipOutput.
                                                return fieldCounter == 0 ? typeness : new TableMapConfig
                                                {
                                                    Name = typeness.Name,
                                                    IsSkipOutput = typeness.IsSkipOutput,
                                                    Fields = typeness.Fields.Select(
                                                        (f, i) =>
                                                        {
                                                            // Field i takes its Source from the instance table's
                                                            // field i, and its Desire, IsRequired and
                                                            // ClusterShapeKeyName from the typeness field. Other
                                                            // properties of the new field keep their defaults.
                                                            // Positions beyond the instance table's field count
                                                            // reuse the typeness field object itself. Example:
                                                            // typeness fields [d1, d2, d3] with instance fields
                                                            // [s1, s2] give (s1→d1), (s2→d2), d3 unchanged.
                                                            return i < t.Fields.Count
                                                                    ? new FieldMapConfig
                                                                    {
                                                                        Source = t.Fields[i].Source,
                                                                        Desire = f.Desire,
                                                                        IsRequired = f.IsRequired,
                                                                        ClusterShapeKeyName = f.ClusterShapeKeyName
                                                                    }
                                                                    : typeness.Fields[i];
                                                        }
                                                    ).ToList()
                                                };
                                            }
                                        })
                                    .ToArray()
                                    ;
                            }
                        })
                    ;
                }
            }

            return tableTypenessMapGenByInherit;
        }

        /// <summary>
        /// Collects every generated typeness table and keeps only the first per name, because
        /// several masters of one group share typeness tables with the same name. Each is passed to
        /// PuzzleBox.FactorClusterShapeKeyNameMap.
        /// </summary>
        public static IDictionary<string, IDictionary<string, string>> FactorClusterShapeKeyNameMapByTable(IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit)
        {
            IDictionary<string, IDictionary<string, string>> sourceNameClusterShapeKeyNameMapByTable;
            lock (tableTypenessMapGenByInherit)
            {
                sourceNameClusterShapeKeyNameMapByTable = tableTypenessMapGenByInherit
                    .Values.SelectMany(t => t)
                    .GroupBy(t => t.Name)
                    .Select(g => g.First())
                    .ToDictionary(table => table.Name, table => PuzzleBox.FactorClusterShapeKeyNameMap(table));
            }
            return sourceNameClusterShapeKeyNameMapByTable;
        }

        /// <summary>
        /// Creates one writer per output name by calling factorWriter once for each name.
        /// </summary>
        public static IDictionary<string, TextWriter> FactorTextWriterMap(Func<string, TextWriter> factorWriter, TableClusterConfig sampleTableClusterConfig, string[] instTableNameDistinctSample, Dictionary<string, TableMapConfig[]> tableTypenessMap)
        {
            IDictionary<string, TextWriter> outputWriterMap;
            lock (instTableNameDistinctSample)
            {
                lock (sampleTableClusterConfig)
                {
                    lock (tableTypenessMap)
                    {
                        // A distinct name is kept when at least one sample table with that name
                        // does not skip output. Typeness tables are added by their own names when
                        // they do not skip output.
                        IEnumerable<string> tables = instTableNameDistinctSample
                                .Where(t => sampleTableClusterConfig.Tables.Where(ts => ts.Name == t).Any(ts => !ts.IsSkipOutput))
                                .Concat(
                                    tableTypenessMap.Values.SelectMany(t => t)
                                    .Where(ts => !ts.IsSkipOutput)
                                    .Select(t => t.Name)
                                )
                                ;
                        // A name appearing in both parts, or in two typeness tables, makes
                        // ToDictionary throw after earlier writers were already created.
                        outputWriterMap = tables
                            .ToDictionary(name => name, name => factorWriter(name));
                        return outputWriterMap;
                    }
                }
            }
        }

        /**
         * instTableCluster Can Not Be Lock
         * @see BDNABEDS.StreamAdapter.AbstractCollider.PuzzleBoxShapeSource.createInstConfigTableCluster()
         * @see BDNABEDS.StreamAdapter.AbstractCollider.PuzzleBoxShapeSourceAmqb.InstConfigTableCluster.CreateBoxConfigsFromTable(TableMapConfig , IDictionary<string, string>)
         */
        public static IDictionary<string, Tuple<string, string>[]> FactorOutputTableNamesMap(TableClusterConfig instTableClusterConfig, IDictionary<string, string> masterTableGroupNameMap, IDictionary<string, TableMapConfig> masterTableMap, IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit)
        {
            IDictionary<string, Tuple<string, string>[]> outputTableNamesMap;
            lock (instTableClusterConfig)
            {
                lock (masterTableGroupNameMap)
                {
                    lock (tableTypenessMapGenByInherit)
                    {
                        lock (masterTableMap)
                        {
                            // For each generated master name, lists (generated name, original
                            // group name) unless the master skips output, followed by (name, name)
                            // for each non-skipped inherited typeness table.
                            outputTableNamesMap = instTableClusterConfig
                                .Tables
                                .ToDictionary(
                                    master => master.Name,
                                    master =>
                                    {
                                        string masterName = master.Name;
                                        string groupName = masterTableGroupNameMap[masterName];
                                        TableMapConfig genMasterTable = masterTableMap[masterName];
                                        // masterTableMap and tableTypenessMapGenByInherit must
                                        // both hold the generated name. The null placeholder for a
                                        // skipped master is removed by the Where.
                                        return new Tuple<string, string>[] { genMasterTable.IsSkipOutput ? null : new Tuple<string, string>(masterName, groupName) }
                                        .Concat(tableTypenessMapGenByInherit[masterName].Where(slave => !slave.IsSkipOutput).Select(slave => new Tuple<string, string>(slave.Name, slave.Name)))
                                        .Where(t => null != t).ToArray();
                                    }
                                );

                            return outputTableNamesMap;
                        }
                    }
                }
            }
        }
        /**
         * instTableCluster Can Not Be Lock
         *    Or configuration of sourceCluster failed on checking  Quantity.
         *    As an example, Some shape found in trying Quantity
         *    of a Shape ONE REF
         */
        public static IDictionary<string, Dictionary<string, string[]>> FactorOutputShapesMap(TableClusterConfig instTableClusterConfig, IDictionary<string, TableMapConfig[]> tableTypenessMapGenByInherit)
        {
            IDictionary<string, Dictionary<string, string[]>> outputShapesMap;
            lock (instTableClusterConfig)
            {
                lock (tableTypenessMapGenByInherit)
                {
                    // Merges each instance table with its inherited typeness tables under the
                    // generated master name. For each master, it maps every non-skipped table name
                    // to the Source values of its output fields, in index order. Example:
                    // MAP0_orders gives {MAP0_orders: [its sources], sampleName: [its sources]}. A
                    // master's own name also appearing among its typeness tables would make the
                    // inner ToDictionary throw.
                    outputShapesMap = instTableClusterConfig
                        .Tables
                        .Select(t => new KeyValuePair<string, TableMapConfig[]>(t.Name, new TableMapConfig[] { t }))
                        .GroupBy(t => t.Key)
                        .Concat(tableTypenessMapGenByInherit.GroupBy(t => t.Key))
                        .GroupBy(g => g.Key)
                        .ToDictionary(
                            g => g.Key,
                            gg => gg.SelectMany(ggg => ggg).Select(gggg => gggg.Value)
                        )
                        .ToDictionary(
                            p => p.Key,
                            p => p.Value
                                .SelectMany(m => m)
                                .Where(t => !t.IsSkipOutput)
                                .ToDictionary(
                                    t => t.Name,
                                    t => GetValidOutputFields(t.Fields.ToArray()).Select(field => field.Source).ToArray()
                                )
                        );
                }
            }

            return outputShapesMap;
        }

        /// <summary>
        /// Gathers the attribute bases of row shapes used by output boxes whose configured table
        /// has at least one AdditionChildOfShape field. Shapes are kept when
        /// PuzzleBoxShapeSource.IsAttribute accepts them, mapped through GetAttriBase, and empty
        /// bases are dropped.
        /// </summary>
        public static HashSet<string> FactorShapesWithAttriInUse(PuzzleBoxShapeSourceCluster sourceCluster, TableClusterConfig instTableClusterConfig)
        {
            // Single throws unless exactly one instance table matches a box's BoxName, so box
            // names must match the instance table names one to one.
            HashSet<string> outputShapesWithAttriInUse = new HashSet<string>(
            sourceCluster
                .Sources
                .SelectMany(s => s.OutputBoxes)
                .Where(box => instTableClusterConfig
                        .Tables
                        .Single(t => t.Name == box.BoxName)
                        .Fields
                        .Any(f => !string.IsNullOrEmpty(f.AdditionChildOfShape))
                )
                .SelectMany(box => box.RowShapes)
                .Distinct()
                .Where(shape => PuzzleBoxShapeSource.IsAttribute(shape))
                .Distinct()
                .Select(shape => PuzzleBoxShapeSource.GetAttriBase(shape))
                .Distinct()
                .Where(shape => !string.IsNullOrEmpty(shape))
                .ToArray()
            )
            ;

            return outputShapesWithAttriInUse;
        }

        /// <summary>
        /// Returns the distinct shapes from sample field sources and additionChildOfs that contain
        /// pathSeparator. The suffix grouping only feeds the trace output.
        /// </summary>
        public static HashSet<string> FactorShapeRefactorSamples(TableClusterConfig sampleTableClusterConfig, string[] additionChildOfs, string pathSeparator)
        {
            // Without a separator nothing can match, so an empty set is returned before any config
            // is read.
            if (string.IsNullOrEmpty(pathSeparator))
            {
                return new HashSet<string>();

            }

            // additionChildOfs is appended once per table and then made unique by Distinct. Null
            // and empty shapes are dropped.
            string[] sampleShapesOfConfigDistinct = sampleTableClusterConfig.Tables
                    .SelectMany(t => t.Fields
                        .Select(f => f.Source).Concat(additionChildOfs)
                        .Where(shape => !string.IsNullOrEmpty(shape))
                    )
                    .Distinct()
                    .ToArray()
            ;

            // Shapes are grouped when one ends with the other, such as "a.b" and "b", to report
            // overlapping names.
            var sampleGroup = sampleShapesOfConfigDistinct.GroupBy(s => s, new FuncEqualityComparer<string>((a, b) => a.EndsWith(b) || b.EndsWith(a)));
            string[][] targetGroups = sampleGroup
                    .Select(items => items.ToArray())
                    .Where(items => 1 < items.Length)
                    .ToArray()
                ;

            // Only groups with two or more members are written to the trace.
            if (0 < targetGroups.Length)
            {
                System.Diagnostics.Trace.WriteLine("Shapes shares found. " + string.Join(",", targetGroups.Select(g => string.Join(" >>><<< ", g))));
            }

            // Example: with separator "." and shapes "a.b" and "b", the result is {"a.b"}.
            return new HashSet<string>(
                sampleShapesOfConfigDistinct
                    .Where(shape => shape.Contains(pathSeparator))
                )
                ;
        }
    }


}
