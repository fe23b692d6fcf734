/*
 * Holds table mapping as read from XML and converts it into the
 * AbstractCollider.TableClusterConfig used at run time. ToOptConfig compiles every named script
 * first, then builds each table with its fields, parsing "1" flags, optional integers and JSON
 * extensions, and resolves shape and row directors through resolvers made by FactorGetDirector.
 * Compiled objects are written back into each ScriptConfig.Value, so the conversion changes the
 * source config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Helpers;
using System.Xml.Serialization;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBox;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    [Serializable]
    public class TableClusterConfig
    {
        [XmlArray]
        public List<TableMapConfig> Tables = new List<TableMapConfig>();
        static public Func<TableMapConfig, T> FactorGetDirector<T>(IDictionary<string, ScriptConfig> scriptMap
            , Func<TableMapConfig, ScriptConfig> getScriptConfig, IDictionary<string, T> directorMap
            , Func<TableMapConfig, string> getDirectorName)
        {

            // Resolution order for a table: its inline script's Value, compiling Code first if
            // needed; else the shared script named by the inline script's Name; else the director
            // named by getDirectorName; else default(T).
            return (t) =>
            {
                var scriptConfig = getScriptConfig(t);
                if (scriptConfig != null)
                {
                    if (scriptConfig.Value == null
                        && !String.IsNullOrEmpty(scriptConfig.Code))
                    {
                        // Storing the result on the ScriptConfig keeps the same inline script from
                        // being compiled again on later lookups.
                        scriptConfig.Value = ScriptConfig.GetRuntimeObj<object>(scriptConfig);
                    }
                    if (scriptConfig.Value != null)
                    {
                        return (T)scriptConfig.Value;
                    }
                    else if (!String.IsNullOrEmpty(scriptConfig.Name))
                    {
                        // A Name missing from the shared scripts throws KeyNotFoundException.
                        return (T)scriptMap[scriptConfig.Name].Value;
                    }
                }
                // Reached when there is no inline script or it yields no value and has no Name;
                // for example ShapeDirector="X" returns shapeDirectorMap["X"], throwing if X is
                // not a key.
                var directorName = getDirectorName(t);
                if (!String.IsNullOrEmpty(directorName))
                {
                    return directorMap[directorName];
                }
                return default(T);
            };
        }

        static public AbstractCollider.TableClusterConfig ToOptConfig(
            TableClusterConfig clusterConfig, IDictionary<string, ShapeDirector> shapeDirectorMap
            , IDictionary<string, RowDirector> rowDirectorMap, IList<ScriptConfig> scripts)
        {
            // Script names must be unique and non-null, as ToDictionary throws otherwise; every
            // shared script is compiled here even if no table refers to it.
            var scriptMap = scripts.ToDictionary(item => item.Name, item => item);
            foreach (var script in scriptMap.Values)
            {
                script.Value = script.Value ?? ScriptConfig.GetRuntimeObj<object>(script);
            }


            var getShapeDirector = FactorGetDirector(scriptMap, t => t.ShapeDirectorScript, shapeDirectorMap, t => t.ShapeDirector);
            var getRowDirector = FactorGetDirector(scriptMap, t => t.RowDirectorScript, rowDirectorMap, t => t.RowDirector);

            // ToList runs the projection at once, so directors resolve and inline scripts compile
            // during this call. ShadowIndex and DestMaxLength become null when empty, otherwise
            // int.Parse, so "12" gives 12 and "abc" throws FormatException; RowInit keeps only
            // Source and DefaultValue.
            var targetConfig = new AbstractCollider.TableClusterConfig()
            {
                Tables = clusterConfig.Tables.Select(
                    t => new AbstractCollider.TableMapConfig()
                    {
                        Name = t.Name,
                        IsSkipOutput = t.SkipOutput == "1",
                        ShadowCopy = t.ShadowCopy,
                        Fields = t.Fields.Select(
                            f => new AbstractCollider.FieldMapConfig()
                            {
                                Source = f.Source,
                                Desire = f.Desire,
                                IsRequired = f.Required == "1",
                                ShadowIndex = !String.IsNullOrEmpty(f.ShadowIndex) ? (int?)(int.Parse(f.ShadowIndex)) : null,
                                DefaultValue = f.DefaultValue,
                                DestMaxLength = !String.IsNullOrEmpty(f.DestMaxLength) ? (int?)(int.Parse(f.DestMaxLength)) : null,
                                IsShapeInvisibleInRow = f.InvisibleInRow == "1",
                                AdditionChildOfShape = f.AdditionChildOf,
                                ClusterShapeKeyName = f.ClusterKeyName,
                                ClusterShapeMutexName = f.ClusterMutexName,
                                Extension = Json.Decode(f.Extension)
                            }).ToList(),
                        RowInit = t.RowInit.Select(
                            f => new AbstractCollider.FieldMapConfig()
                            {
                                Source = f.Source,
                                DefaultValue = f.DefaultValue
                            }).ToList(),
                        ShapeDirector =
                        getShapeDirector(t),
                        RowDirector = getRowDirector(t),
                        Extension = Json.Decode(t.Extension)
                    }).ToList(),
                ScriptMap = scriptMap
            };
            return targetConfig;
        }
    }

    [Serializable]
    public class TableMapConfig : BaseConfig
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string SkipOutput;

        [XmlAttribute]
        public string ShadowCopy;

        [XmlAttribute]
        public string ShapeDirector;

        [XmlAttribute]
        public string RowDirector;


        /// <summary>
        /// With no XML attribute, XmlSerializer reads these as child elements; when present they
        /// take precedence over the ShapeDirector and RowDirector names.
        /// </summary>
        public ScriptConfig ShapeDirectorScript;
        public ScriptConfig RowDirectorScript;

        [XmlArray]
        public List<FieldMapConfig> Fields = new List<FieldMapConfig>();

        [XmlArray]
        public List<FieldMapConfig> RowInit = new List<FieldMapConfig>();
    }
}
