/*
 * Row shape mapping the JSON keys COLUMN_NAME, TABLE_NAME and VERTICALS to string properties. It
 * is also usable by XmlSerializer, with nil support for a null root.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace soldera.Extractor.DTO
{
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class SubscriptionJson
    {
        [JsonProperty(PropertyName = "COLUMN_NAME")]
        public string ColumnName { get; set; }

        [JsonProperty(PropertyName = "TABLE_NAME")]
        public string TableName { get; set; }

        [JsonProperty(PropertyName = "VERTICALS")]
        public string Verticals { get; set; }
    }
}
