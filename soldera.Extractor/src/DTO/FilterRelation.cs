/*
 * Row shape for filter relations, mapped by Newtonsoft.Json to the upper-case keys in the
 * attributes and also usable by XmlSerializer. XmlRoot with IsNullable lets a null instance be
 * written as an element marked nil.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace soldera.Extractor.DTO
{
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class FilterRelation
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "TABLE_NAME")]
        public string TableName { get; set; }

        [JsonProperty(PropertyName = "COLUMN_NAME")]
        public string ColumnName { get; set; }

        /// <summary>
        /// ParentId and Level are plain ints, so a key missing from the JSON leaves them at 0.
        /// </summary>
        [JsonProperty(PropertyName = "PARENT_ID")]
        public int ParentId { get; set; }

        [JsonProperty(PropertyName = "REL_COLUMN_NAME")]
        public string RelColumnName { get; set; }

        [JsonProperty(PropertyName = "PK_NAME")]
        public string PkName { get; set; }

        [JsonProperty(PropertyName = "APPEND_QUERY")]
        public string AppendQuery { get; set; }

        [JsonProperty(PropertyName = "LEVEL")]
        public int Level { get; set; }

        /// <summary>
        /// Active and Ignore stay raw strings, and no flag parsing happens in this type.
        /// </summary>
        [JsonProperty(PropertyName = "ACTIVE")]
        public string Active { get; set; }

        [JsonProperty(PropertyName = "IGNORE")]
        public string Ignore { get; set; }
    }
}
