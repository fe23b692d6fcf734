/*
 * Runs the extractor against moto. ResetMoto clears moto and queues the Athena results a test
 * expects, and RunInstances creates EC2 instances through the EC2 API. The tests then extract
 * through the console entry point, an AthenaConnection or AWSDatabase. The first test writes a
 * config with one Athena table and two EC2 tables and checks the CSV files in the zip it produces.
 * The second reads EC2 instances two per page, and the third checks the error for an unknown
 * region. Each test calls ResetMoto first, so it starts from a cleared moto with its own queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using SOLDERA.Common.ADO.AthenaADO;
using soldera.Extractor;
using soldera.Extractor.DAO;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// Athena and EC2 against moto on 127.0.0.1:5000 (.ci/moto.sh): Athena results are what the
    /// test queues at moto first, EC2 instances are made through the EC2 API.
    /// </summary>
    public class AthenaTests
    {
        public const string Endpoint = "http://127.0.0.1:5000";
        // Athena fixes the columns of an EC2 type at its first query in the process, so all tests use these.
        const string InstancesQuery = "EC2:${Instances(Id:/InstanceId, Type:/InstanceType/Value)}";

        /// <summary>
        /// Clears moto and queues one Athena result per row list (first row = column names).
        /// </summary>
        public static void ResetMoto(params string[][][] results)
        {
            // The AWS clients created later in the process go to moto through this variable; the
            // Athena config picks it up by its ServiceId.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", Endpoint);
            using (var web = new WebClient())
            {
                // The reset comes before the queue is posted, so it clears earlier instances and
                // results without touching the new ones.
                web.UploadString(Endpoint + "/moto-api/reset", "");
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Each row list becomes one result whose column info is taken from its first row.
                // For example, the lists id,name and 1,alpha give two rows and the columns id and
                // name, both varchar. Every list needs at least one row for rows[0]; ResetMoto()
                // with no lists posts an empty queue.
                web.UploadString(Endpoint + "/moto-api/static/athena/query-results", JsonConvert.SerializeObject(new
                {
                    results = results.Select(rows => new
                    {
                        rows = rows.Select(r => new { Data = r.Select(v => new { VarCharValue = v }) }),
                        column_info = rows[0].Select(n => new { Name = n, Type = "varchar" })
                    })
                }));
            }
        }

        /// <summary>
        /// Each call to RunInstances makes its own reservation holding one t2.micro from the first
        /// image moto lists, and the instance ids are returned in the order they were made.
        /// </summary>
        static List<string> RunInstances(int reservations)
        {
            using (var ec2 = new AmazonEC2Client(new BasicAWSCredentials("testing", "testing"), RegionEndpoint.USEast1))
            {
                var image = ec2.DescribeImages(new DescribeImagesRequest()).Images[0].ImageId;
                return Enumerable.Range(0, reservations).Select(i => ec2.RunInstances(new RunInstancesRequest { ImageId = image, MinCount = 1, MaxCount = 1, InstanceType = InstanceType.T2Micro }).Reservation.Instances[0].InstanceId).ToList();
            }
        }

        [Fact]
        public void AthenaTableAndEc2InstancesAreExtractedFromTheConfig()
        {
            // Only the orders query goes to Athena; the two EC2 tables are read through the EC2
            // API, so one queued result is enough.
            ResetMoto(new[] { new[] { "id", "name" }, new[] { "1", "alpha" }, new[] { "2", "beta" } });
            var ids = RunInstances(2);
            // A fresh folder per run ensures the zip that Single() looks for is the only one
            // there.
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var config = Path.Combine(folder, "athena.config");
            // moto answers DescribeVolumes even with DryRun set, so Open's EC2 permission check is skipped.
            File.WriteAllText(config, "<configuration><Connection Type=\"AWS\">"
                + string.Concat(new Dictionary<string, string> { { "DEBUG_SkipOpenConn", "1" }, { "Database", "sales" }, { "Region", "us-east-1" }, { "EC2Connection", "us-east-1" }, { "OutputS3BucketName", "s3://results/" }, { "ApiInAuthType", "AccessKey" }, { "AccessKeyID", "testing" }, { "SecretAccessKey", "testing" } }
                    .Select(p => $"<Property Name=\"{p.Key}\" Value=\"{p.Value}\" />"))
                + $"</Connection><Tables><Table TableType=\"orders\"><SQL>SELECT id, name FROM orders</SQL></Table><Table TableType=\"instances\"><SQL>{InstancesQuery}</SQL></Table>"
                // A non-nullable column read through "|" alternatives keeps the rows.
                + "<Table TableType=\"kept\"><SQL>EC2:${Instances(Id:/InstanceId|/InstanceType/Value:Nullable=false, Type:/InstanceType/Value)}</SQL></Table></Tables></configuration>");

            // RunCmd reads the config given after -X, writes its zip into the folder given after
            // -O, and returns 0 on success.
            Assert.Equal(0, ExtractorConsole.RunCmd(new[] { "-X", config, "-O", folder }));

            using (var zip = new ZipFile(Directory.GetFiles(folder, "*.zip").Single()))
            {
                // The helper drops a leading byte order mark and empty lines, so each entry is one
                // CSV line, header first.
                Func<string, string[]> csv = name => new StreamReader(zip.GetInputStream(zip.GetEntry(name))).ReadToEnd().Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { "\"id\",\"name\"", "\"1\",\"alpha\"", "\"2\",\"beta\"" }, csv("orders.csv"));
                var instances = csv("instances.csv");
                Assert.Equal("\"Id\",\"Type\"", instances[0]);
                // Instances come back in no fixed order, so both sides are sorted before
                // comparing.
                Assert.Equal(ids.Select(i => $"\"{i}\",\"t2.micro\"").OrderBy(l => l), instances.Skip(1).OrderBy(l => l));
                // Every instance has an InstanceId, so the first alternative always gives a value
                // and the non-nullable column drops no row; kept.csv therefore matches
                // instances.csv, header included.
                Assert.Equal(instances.OrderBy(l => l), csv("kept.csv").OrderBy(l => l));
            }
        }

        [Fact]
        public void Ec2InstancesArePagedThroughNextToken()
        {
            // Nothing is queued here because this query goes only to EC2.
            ResetMoto();
            var ids = RunInstances(3);
            // The connection string names only EC2 settings and access keys; no Athena database or
            // output bucket is needed for an EC2 query.
            using (var connection = new AthenaConnection { ConnectionString = "DEBUG_SkipOpenConn=1;EC2Connection=us-east-1;ApiInAuthType=AccessKey;AccessKeyID=testing;SecretAccessKey=testing" })
            {
                connection.Open();
                var command = (AthenaCommand)connection.CreateCommand();
                command.CommandText = InstancesQuery;
                // moto pages DescribeInstances by reservation: 2 and then 1 with NextToken between.
                command.CommandConfig.MaxPageSize = 2;
                var read = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) read.Add((string)reader["Id"]);
                }
                // All three instances have to be read across the pages, none lost or repeated.
                Assert.Equal(ids.OrderBy(i => i), read.OrderBy(i => i));
                // The client keeps the page tokens it used: three reservations at two per page
                // make two pages, and the test expects two entries.
                Assert.Equal(2, ((Athena.SolderaEC2ClientBase)connection.ConnectionConfig.ExecConnectionMap["AmazonEC2"][0].AmazonClient).Tokens.Count);
            }
        }

        [Fact]
        public void WrongRegionEndsWithTheAthenaClientsMessage()
        {
            ResetMoto();
            // The region is one that does not exist, while the endpoint still comes from
            // AWS_ENDPOINT_URL.
            var database = new AWSDatabase { Database = "sales", Region = "xx-nowhere-9", OutputS3BucketName = "s3://results/", ApiInAuthType = "AccessKey", AccessKeyID = "testing", SecretAccessKey = "testing" };

            var error = Assert.ThrowsAny<Exception>(() => database.GetSqlSession().Open());

            // The failure surfaces from Open, and its message must name the StartQueryExecution
            // call.
            Assert.Contains("Error when StartQueryExecution", error.Message);
        }
    }
}
