using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider
{
    public class BaseConfig
    {
        public Object Extension;
    }

    public class FieldMapConfig : BaseConfig
    {
        public String Source;

        public String Desire;

        public Boolean IsRequired;

        /// <summary>
        /// Nullable so that an unset index can be told apart from index 0.
        /// </summary>
        public Int32? ShadowIndex;

        public string DefaultValue;

        /// <summary>
        /// Null means no length limit is set for the destination.
        /// </summary>
        public int? DestMaxLength;

        /// <summary>
        /// 当前的 field output, 不会被 Row Box 记录在行中（作为商议计算值 只作行内调配用，不参与 行 和 表 操作）
        /// </summary>
        public bool IsShapeInvisibleInRow;

        public string AdditionChildOfShape;

        public string ClusterShapeKeyName;

        public string ClusterShapeMutexName;

    }

    public class PuzzleConfig
    {
        public Boolean IsAsCloseChild;

        /// <summary>
        /// Concurrent so it can be filled while several readers share this config.
        /// </summary>
        public ConcurrentDictionary<string, string> XmlSampleTreeMap = new ConcurrentDictionary<string, string>();

        public IDictionary<string, IList<string>> AdditionShapeChildMap = new Dictionary<string, IList<string>>();

        public IDictionary<string, IList<string>> OverWriteShapeChildMap = new Dictionary<string, IList<string>>();

        public IDictionary<string, bool> CloseAsChildMap = new Dictionary<string, bool>();

        public String PathSeparator;

        /// <summary>
        /// close single element
        /// </summary>
        public bool IsCloseSingleElement = true;

        /// <summary>
        /// 读 XML 中的 name 值时默认 trim 空白字符
        /// </summary>
        public bool IsTrimNameAtPostRead = true;

        /// <summary>
        /// 读 XML 中的 value 值时默认 trim 空白字符
        /// </summary>
        public bool IsTrimValueAtPostRead = true;

    }

    public class TableClusterConfig
    {
        public IList<TableMapConfig> Tables = new List<TableMapConfig>();
        public IDictionary<string, ColliderTransform.ScriptConfig> ScriptMap = new Dictionary<string, ColliderTransform.ScriptConfig>();
    }

    public class TableMapConfig : BaseConfig
    {
        /// <summary>
        /// 当前表格的名称
        /// </summary>
        public String Name;

        /// <summary>
        /// 要记录到表中的字段映射
        /// </summary>
        public IList<FieldMapConfig> Fields = new List<FieldMapConfig>();

        /// <summary>
        /// 为转换到数据行设定需要的 初始值
        /// </summary>
        public IList<FieldMapConfig> RowInit = new List<FieldMapConfig>();

        /// <summary>
        /// TableRow 结构中的 IsSkipOutput
        /// </summary>
        public Boolean IsSkipOutput;

        /// <summary>
        /// 复制存储表的字段数据到该含字段 所指定的 表行中
        /// </summary>
        public String ShadowCopy;

        /// <summary>
        /// Directors are public fields with no default, so they stay null until set in
        /// configuration.
        /// </summary>
        public PuzzleBox.ShapeDirector ShapeDirector;
        public PuzzleBox.RowDirector RowDirector;
    }
}
