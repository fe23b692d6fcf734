// Stands in for the string constants EncryptionOption and QueryExecutionState of the AWSSDK.Athena
// package (not served for net48), as AWSSDK.Core ConstantClass values.
using Amazon.Runtime;

namespace Amazon.Athena
{
    public class EncryptionOption : ConstantClass
    {
        public static readonly EncryptionOption CSE_KMS = new EncryptionOption("CSE_KMS");
        public static readonly EncryptionOption SSE_KMS = new EncryptionOption("SSE_KMS");
        public static readonly EncryptionOption SSE_S3 = new EncryptionOption("SSE_S3");

        public EncryptionOption(string value) : base(value)
        {
        }
    }

    public class QueryExecutionState : ConstantClass
    {
        public static readonly QueryExecutionState CANCELLED = new QueryExecutionState("CANCELLED");
        public static readonly QueryExecutionState FAILED = new QueryExecutionState("FAILED");
        public static readonly QueryExecutionState SUCCEEDED = new QueryExecutionState("SUCCEEDED");

        public QueryExecutionState(string value) : base(value)
        {
        }
    }
}
