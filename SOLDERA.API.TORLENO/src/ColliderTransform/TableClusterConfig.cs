/*
 * Converts the XML-facing table mapping into the typed AbstractCollider.TableClusterConfig.
 * ToOptConfig first compiles every listed script that lacks a Value. It then builds one resolver
 * each for shape and row directors with FactorGetDirector, and maps each table and field, turning
 * "1" flags into booleans, numeric text into ints and Extension text into JSON objects. Scripts
 * must be compiled before tables are built, since a table may refer to a script by name and read
 * its Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Web.Helpers;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class TableClusterConfig
    {
        /// <summary>
        /// Returns a resolver that, for a table, prefers its inline script, compiling it once and
        /// storing the object in its Value. Next it tries a script looked up by Name in scriptMap,
        /// then the director named on the table in directorMap, and otherwise returns default(T).
        /// Example: a table whose ShapeDirectorScript has only Name "S1" gets
        /// scriptMap["S1"].Value; one with no script and ShapeDirector "X" gets
        /// shapeDirectorMap["X"].
        /// </summary>
        public static Func<TableMapConfig, T> FactorGetDirector<T>(IDictionary<string, ScriptConfig> scriptMap, Func<TableMapConfig, ScriptConfig> getScriptConfig, IDictionary<string, T> directorMap, Func<TableMapConfig, string> getDirectorName)
        {
            return t =>
            {
                var scriptt = getScriptConfig(t);
                if (scriptt != null)
                {
                    if (scriptt.Value == null && !string.IsNullOrEmpty(scriptt.Code))
                        scriptt.Value = ScriptConfig.GetRuntimeObj<Object>(scriptt);
                    if (scriptt.Value != null) return (T)scriptt.Value;
                    // With the map from ToOptConfig, a Name missing from it throws
                    // KeyNotFoundException.
                    if (!string.IsNullOrEmpty(scriptt.Name)) return (T)scriptMap[scriptt.Name].Value;
                }
                var shapeDirectorName = getDirectorName(t);
                if (!string.IsNullOrEmpty(shapeDirectorName))
                    return directorMap[shapeDirectorName];
                else
                    return default(T);
            };
        }

        public static SOLDERA.API.TORLENO.AbstractCollider.TableClusterConfig ToOptConfig(TableClusterConfig clusterConfig, IDictionary<string, ShapeDirector> shapeDirectorMap, IDictionary<string, RowDirector> rowDirectorMap, IList<ScriptConfig> scripts)
        {
            // ToDictionary throws on a duplicate or null Name. Each script without a Value is
            // compiled here so tables referring to it by name find its object.
            var scriptMap = scripts.ToDictionary(item => item.Name, item => item);
            foreach (var script in scriptMap.Values)
            {
                script.Value = script.Value ?? ScriptConfig.GetRuntimeObj<Object>(script);
            }
            var getShapeDirector = FactorGetDirector(scriptMap, t => t.ShapeDirectorScript, shapeDirectorMap, t => t.ShapeDirector);
            var getRowDirector = FactorGetDirector(scriptMap, t => t.RowDirectorScript, rowDirectorMap, t => t.RowDirector);
            var config = new SOLDERA.API.TORLENO.AbstractCollider.TableClusterConfig
            {
                Tables = clusterConfig.Tables.Select(t =>
                    {
                        // Lists are built eagerly with ToList, so director lookups and script
                        // compiles for every table happen during this call; RowInit keeps only
                        // Source and DefaultValue from each entry.
                        var mapping = new SOLDERA.API.TORLENO.AbstractCollider.TableMapConfig
                        {
                            Name = t.Name,
                            IsSkipOutput = t.SkipOutput == "1",
                            ShadowCopy = t.ShadowCopy,
                            Fields = t.Fields.Select(f =>
                            {
                                // ShadowIndex and DestMaxLength become null when empty and go
                                // through int.Parse otherwise, so "50" gives 50 and "abc" throws
                                // FormatException.
                                var field = new SOLDERA.API.TORLENO.AbstractCollider.FieldMapConfig
                                {
                                    Source = f.Source,
                                    Desire = f.Desire,
                                    IsRequired = f.Required == "1",
                                    ShadowIndex = !string.IsNullOrEmpty(f.ShadowIndex) ? int.Parse(f.ShadowIndex) : (int?)null,
                                    DefaultValue = f.DefaultValue,
                                    DestMaxLength = !string.IsNullOrEmpty(f.DestMaxLength) ? int.Parse(f.DestMaxLength) : (int?)null,
                                    IsShapeInvisibleInRow = f.InvisibleInRow == "1",
                                    AdditionChildOfShape = f.AdditionChildOf,
                                    ClusterShapeKeyName = f.ClusterKeyName,
                                    ClusterShapeMutexName = f.ClusterMutexName,
                                    Extension=Json.Decode(f.Extension),
                                };
                                return field;
                            }).ToList(),
                            RowInit = t.RowInit.Select(f => new SOLDERA.API.TORLENO.AbstractCollider.FieldMapConfig { Source = f.Source, DefaultValue = f.DefaultValue}).ToList(),
                            ShapeDirector = getShapeDirector(t),
                            RowDirector = getRowDirector(t),
                            Extension = Json.Decode(t.Extension),
                        };
                        return mapping;
                    }).ToList(),
                ScriptMap = scriptMap,
            };
            return config;
        }

        /// <summary>
        /// 将文件映射到shape的关系
        /// </summary>
        [XmlArray]
        public List<TableMapConfig> Tables = new List<TableMapConfig>();
    }
}
