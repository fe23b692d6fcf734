// Stands in for the data types of Amazon.Athena.Model in the AWSSDK.Athena package (not served for
// net48); property names are the Athena JSON member names. Lists start empty, as the callers expect.
using System.Collections.Generic;

namespace Amazon.Athena.Model
{
    public class QueryExecutionContext
    {
        public string Database { get; set; }
    }

    public class ResultConfiguration
    {
        public string OutputLocation { get; set; }
        public EncryptionConfiguration EncryptionConfiguration { get; set; }
    }

    public class EncryptionConfiguration
    {
        public EncryptionOption EncryptionOption { get; set; }
        public string KmsKey { get; set; }
    }

    public class QueryExecution
    {
        public QueryExecutionStatus Status { get; set; }
    }

    public class QueryExecutionStatus
    {
        public QueryExecutionState State { get; set; }
        public string StateChangeReason { get; set; }
    }

    public class ResultSet
    {
        public List<Row> Rows { get; set; } = new List<Row>();
        public ResultSetMetadata ResultSetMetadata { get; set; }
    }

    public class ResultSetMetadata
    {
        public List<ColumnInfo> ColumnInfo { get; set; } = new List<ColumnInfo>();
    }

    public class ColumnInfo
    {
        public string Name { get; set; }
    }

    public class Row
    {
        public List<Datum> Data { get; set; } = new List<Datum>();
    }

    public class Datum
    {
        public string VarCharValue { get; set; }
    }
}
