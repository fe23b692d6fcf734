using Amazon.EC2;

namespace Athena
{
    /// <summary>
    /// Base for EC2 connections; AmazonEC2Client is set by Connect and is null until then.
    /// </summary>
    public abstract class Ec2ApiConnection : SolderaDescribeConnection
    {
        public AmazonEC2Client AmazonEC2Client { get; set; }

        static Ec2ApiConnection()
        {
            // SDK v4 leaves empty lists null unless told otherwise; the describe clients enumerate them.
            Amazon.AWSConfigs.InitializeCollections = true;
        }

        public abstract void Dispose();
    }
}
