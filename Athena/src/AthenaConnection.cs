/*
 * Abstract base for Athena connections: holds the Athena client, default database, S3 output
 * bucket, KMS key ID and encryption option, and requires subclasses to implement Dispose.
 */
using Amazon.Athena;
using Amazon.Athena.Model;
using SOLDERALog;

namespace Athena
{
    public abstract class AthenaConnection : SolderaDescribeConnection
    {
        public Amazon.Athena.AmazonAthenaClient AWSAthenaClient { get; set; }
        public string DefaultDatabasename { get; set; }
        public string OutputS3BucketName { get; set; }
        public string KMSKeyID { get; set; }
        public string KMSEncryptionOption { get; set; }

        public abstract void Dispose();
    }
}
