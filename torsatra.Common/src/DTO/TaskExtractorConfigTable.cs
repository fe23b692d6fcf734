using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// One output table: &lt;Table TableType="" MaxLine="0" StoredProcedureString="" HiddenFields="a,b"&gt;
    /// &lt;SQL/&gt; &lt;Script/&gt;... &lt;EndScript/&gt;... &lt;FinalScript/&gt;...
    /// &lt;Fields&gt;&lt;Field Name="" FileColumnName="" Expression=""/&gt;...&lt;/Fields&gt; &lt;/Table&gt;
    /// </summary>
    public class TaskExtractorConfigTable
    {
        [XmlAttribute]
        public string TableType { get; set; }
        /// <summary>
        /// Rows per output file; 0 writes one file.
        /// </summary>
        [XmlAttribute]
        public int MaxLine { get; set; }
        [XmlAttribute]
        public string StoredProcedureString { get; set; }
        /// <summary>
        /// Comma list of query columns left out of the output.
        /// </summary>
        [XmlAttribute]
        public string HiddenFields { get; set; }

        public string SQL { get; set; }
        [XmlElement("Script")]
        public List<string> Script { get; set; }
        [XmlElement("EndScript")]
        public List<string> EndScript { get; set; }
        [XmlElement("FinalScript")]
        public List<string> FinalScript { get; set; }
        [XmlArray("Fields"), XmlArrayItem("Field")]
        public BindingList<TaskLoaderConfigTableField> Fields { get; set; }

        public TaskExtractorConfigTable()
        {
            Script = new List<string>();
            EndScript = new List<string>();
            FinalScript = new List<string>();
            Fields = new BindingList<TaskLoaderConfigTableField>();
        }

        /// <summary>
        /// File of part index: TableType.csv for part 0, TableType_1.csv for part 1, and so on.
        /// </summary>
        public string GetOutputFileName(int index)
        {
            return index == 0 ? TableType + ".csv" : string.Format("{0}_{1}.csv", TableType, index);
        }

        public bool IsHiddenFiled(string fieldName)
        {
            return (HiddenFields ?? "").Split(',').Any(i => i.Trim().Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
