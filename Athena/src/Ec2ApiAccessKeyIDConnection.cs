/*
 * Creates an EC2 client from a fixed access key ID and secret key for the inherited region
 * endpoint, and names the connection by region and key ID for sharing and for logs.
 */
using Amazon.EC2;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Athena
{
    public class Ec2ApiAccessKeyIDConnection : Ec2ApiConnection, IEc2ApiConnection, IDisposable
    {
        public readonly String awsAccessKeyID = String.Empty;
        private readonly String awsSecretAccessKey = String.Empty;

        public Ec2ApiAccessKeyIDConnection(
            String accessKeyID,
            String secretAccessKey)
        {
            awsAccessKeyID = accessKeyID;
            awsSecretAccessKey = secretAccessKey;
        }

        public SolderaEC2Client Connect()
        {
            // The key ID is logged in clear but the secret is replaced by asterisks, so the secret
            // never reaches the log.
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], Connecting to AWS using access key ID {0} and secret Access Key {1}...\r\n"
                    + GetDisplayName(),
                awsAccessKeyID,
                "*********"
            );
            AmazonEC2Client = new AmazonEC2Client(awsAccessKeyID, awsSecretAccessKey, BucketRegionEndpoint);
            SOLDERALog.SOLDERALogger.DEFAULT.Debug("[Thread id=" + Thread.CurrentThread.ManagedThreadId + "], AmazonEC2Client created [HashCode=" + AmazonEC2Client.GetHashCode() + "]");
            return new SolderaEC2Client(this)
            {
                DisplayName = GetDisplayName()
            };
        }

        /// <summary>
        /// Two connections in the same region with the same key ID produce the same key, so they
        /// share results even if their secrets differ.
        /// </summary>
        public override String GetUniqueName()
        {
            return String.Join("|",
                GetShortName(BucketRegion),
                GetShortName(awsAccessKeyID));
        }
        public override String GetDisplayName()
        {
            Char split = ',';
            Dictionary<String, String> values = new Dictionary<String, String>
            {
                {"Region", GetShortName(BucketRegion)},
                {"KeyID", GetShortName(awsAccessKeyID)},
            };
            return String.Join(split.ToString(), values.Select(i => i.Key + ":" + i.Value));
        }
        #region IDisposable Support
        /// <summary>
        /// Holds only strings; the EC2 client it creates is disposed by
        /// SolderaEC2ShareClient.Close, not here.
        /// </summary>
        public override void Dispose()
        {

        }
        #endregion
    }
}
