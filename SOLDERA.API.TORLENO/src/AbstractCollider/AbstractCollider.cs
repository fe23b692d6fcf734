/*
 * Holds plain configuration that describes how read source data maps to output. A table cluster
 * lists tables and named scripts. Each table has field mappings, row-initial fields and optional
 * directors. Puzzle settings steer path joining, element closing and trimming, and keep
 * name-to-parent and shape-child maps.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections.Concurrent;

using SOLDERA.API.TORLENO.ColliderTransform;

namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public class BaseConfig
    {
        /// <summary>
        /// A free-form slot shared by field and table configs.
        /// </summary>
        public object Extension;
    }

    public class FieldMapConfig
        : BaseConfig
    {
        public string Source;
        public string Desire;
        public bool IsRequired;
        public int? ShadowIndex;
        public string DefaultValue;
        public int? DestMaxLength;
        public bool IsShapeInvisibleInRow = false;

        /// <summary>
        /// Null means the field adds no extra child to its shape.
        /// </summary>
        public string AdditionChildOfShape = null;

        // mark elements compose to a cluster while cluster has shapes shadow keyName/ mutex keyName(default)
        public string ClusterShapeKeyName = null;
        public string ClusterShapeMutexName = null;
    }

    public class PuzzleConfig
    {
        public bool IsAsCloseChild = false;
        /// <summary>
        /// CompileCSV passes this to FactorSourceAction, which seeds the path step list with it and
        /// joins the steps with it.
        /// </summary>
        public string PathSeparator;

        /// <summary>
        /// This has the same shape as the map AnalyzeChildMap fills: an element or attribute name
        /// keyed to its parent name. It is concurrent so parallel tasks can add to it.
        /// </summary>
        public ConcurrentDictionary<string, string> XmlSampleTreeMap = new ConcurrentDictionary<string, string>();

        public IDictionary<string, IList<string>> AdditionShapeChildMap = new Dictionary<string, IList<string>>();
        public IDictionary<string, IList<string>> OverWriteShapeChildMap = new Dictionary<string, IList<string>>();

        public IDictionary<string, bool> CloseAsChildMap = new Dictionary<string, bool>();

        /// <summary>
        /// When true, a self-closing element can close its shapes because no end tag follows it.
        /// </summary>
        public bool IsCloseSingleElement = true;

        /// <summary>
        /// Both trim flags default to true, so names and values are trimmed unless switched off.
        /// </summary>
        public bool IsTrimNameAtPostRead = true;
        public bool IsTrimValueAtPostRead = true;
    }

    /// <summary>
    /// describe how source data and data-structure target logically mapping
    /// the concept based on inter-table mapping relationship
    /// </summary>
    public class TableClusterConfig
    {
        public IList<TableMapConfig> Tables = new List<TableMapConfig>();
        public IDictionary<string, ScriptConfig> ScriptMap = new Dictionary<string, ScriptConfig>();
    }

    public class TableMapConfig
        : BaseConfig
    {
        public string Name;
        public bool IsSkipOutput = false;
        public string ShadowCopy;
        public PuzzleBox.ShapeDirector ShapeDirector = null;
        public PuzzleBox.RowDirector RowDirector = null;

        public IList<FieldMapConfig> Fields = new List<FieldMapConfig>();
        public IList<FieldMapConfig> RowInit = new List<FieldMapConfig>();
    }
}
