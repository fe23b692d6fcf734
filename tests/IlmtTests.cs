/*
 * Runs the REST extraction against a local HTTP server and checks the CSV entries it writes into a
 * zip. Each test makes a fresh temporary folder, writes a table configuration there, turns an
 * ILMTRESTfulAPIAction into a task DTO, gets a connection from HelperClient.TestILMTConnection and
 * hands them all to RESTfulAPIExtractor.InvokeILMTTask. Results are read back with SharpZipLib and
 * compared line by line. The last test runs a saved task file with a wrong password and expects no
 * zip.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using SOLDERA.API.ILMT;
using soldera.Extractor.DTO;
using soldera.Extractor.RESTfulAPITask;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// The ILMT source against the stand-in that .ci/api-servers.sh starts on 127.0.0.1:18081 with
    /// stubs/ilmt/sample (computers: 5 rows, computer_systems: 8 rows).
    /// </summary>
    public class IlmtTests
    {
        const string Url = "http://127.0.0.1:18081/";

        static string Folder()
        {
            // A GUID-named folder per test keeps repeated or parallel runs from sharing config or
            // zip files.
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Table(string name, string resource, string fields, string more = "")
        {
            // FetchSize 2 makes the server answer in pages of two rows, so the five- and eight-row
            // resources need several requests; more adds extra Field elements inside the same
            // Table.
            return $"<Table><Name>{name}</Name><FetchSize>2</FetchSize>" + Fields(resource, fields) + more + "</Table>";
        }

        static string Fields(string resource, string fields)
        {
            // Each Destination=Key pair becomes one Field; for example ResourceID=id with resource
            // computers gives Source api/sam/v2/computers?token={$}, Key id and Destination
            // ResourceID, the doubled braces emitting a literal {$}.
            return string.Concat(fields.Split(',').Select(f => f.Split('='))
                .Select(f => $"<Field Source=\"api/sam/v2/{resource}?token={{$}}\" Key=\"{f[1]}\" Destination=\"{f[0]}\" />"));
        }

        static string Config(string folder, string tables = null)
        {
            var path = Path.Combine(folder, "ilmt.xml");
            File.WriteAllText(path, "<configuration version=\"1.0\" source=\"test\"><Authentication><Field Source=\"/api/get_token\" Key=\"token\" TimeOut=\"60000\" /></Authentication><Tables>"
                + (tables ?? Table("GS_OPERATING_SYSTEM", "computers", "ResourceID=id,Caption0=os")
                + Table("GS_COMPUTER_SYSTEM", "computer_systems", "ResourceID=computer_id,Manufacturer0=computer_hardware.server_vendor,SystemType0=type")
                + Table("AddRemove", "software_instances", "ResourceID=computer_id,DisplayName=product_name", Fields("computer_systems", "ResourceID=computer_id,Publisher=hardware_manufacturer"))
                + Table("AddRemove_Pass-Through", "computer_systems", "ResourceID=computer_id,ClusterID=cluster_id"))
                + "</Tables></configuration>");
            return path;
        }

        static string[] ReadCsv(string zip, string entryName)
        {
            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry(entryName))))
            {
                // The byte order mark is trimmed so the header starts with a quote, and blank
                // lines are dropped so Length counts only the header plus data rows.
                return reader.ReadToEnd().Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void IlmtTaskWritesEveryPageOfEachTable()
        {
            var folder = Folder();
            var config = Config(folder);
            var zip = Path.Combine(folder, "ilmt.zip");
            // The same DTO is passed both to TestILMTConnection and to InvokeILMTTask, so both use
            // these settings.
            var dto = new ILMTRESTfulAPIAction { Uri = Url, UserName = "ilmt_admin", Password = "Stand-in-1", AuthType = "UPP" }.FactorAPITaskDTO();
            var extractor = new RESTfulAPIExtractor();
            extractor.ExtractorEventHandle += e => { };

            // The connection is obtained first and passed in; the CancellationTokenSource is never
            // cancelled, so the run goes to the end.
            extractor.InvokeILMTTask(config, dto, HelperClient.TestILMTConnection(config, dto), zip, new System.Threading.CancellationTokenSource());

            // Computer 4 has no detailed_hw_operating_systems list; the other rows still come out.
            var os = ReadCsv(zip, "GS_OPERATING_SYSTEM.csv");
            // Six lines are the header plus all five computer rows.
            Assert.Equal(6, os.Length);
            Assert.StartsWith("\"ResourceID\",", os[0]);
            Assert.StartsWith("\"1\",", os[1]);
            Assert.StartsWith("\"5\",", os[5]);
            var cs = ReadCsv(zip, "GS_COMPUTER_SYSTEM.csv");
            // Eight computer systems plus the header give nine lines.
            Assert.Equal(9, cs.Length);
            Assert.StartsWith("\"7\",\"Microsoft Corporation\",", cs[7]);
            // Two resources, each over several pages, follow one another in one file.
            var ar = ReadCsv(zip, "AddRemove.csv");
            // Thirteen data rows: five from software_instances, then eight from computer_systems,
            // so ar[5] is the last software row and ar[13] the eighth computer system, whose
            // DisplayName is empty.
            Assert.Equal(14, ar.Length);
            Assert.StartsWith("\"6\",\"IBM Java SDK\",", ar[5]);
            Assert.StartsWith("\"8\",\"\",\"\",", ar[13]);
            // Row 8's cluster_id is empty: its ClusterName stays in its column.
            var pt = ReadCsv(zip, "Pass-Through_A.csv");
            // The table named AddRemove_Pass-Through is read back from the entry
            // Pass-Through_A.csv.
            Assert.Equal("\"1\",\"prod-cluster\",\"1\"", pt[1]);
            Assert.Equal("\"8\",\"\",\"\"", pt[8]);
        }

        // Row 1, the first page, has no parent_id and is left out; the header still heads the rows of the later pages.
        [Fact]
        public void PassThroughHeaderComesWithTheFirstRowsWritten()
        {
            var folder = Folder();
            // Replace lowers FetchSize to 1, so each row arrives on its own page.
            var config = Config(folder, Table("AddRemove_Pass-Through", "computer_systems", "ResourceID=parent_id,Name=host_name").Replace("<FetchSize>2<", "<FetchSize>1<"));
            var zip = Path.Combine(folder, "ilmt.zip");
            var dto = new ILMTRESTfulAPIAction { Uri = Url, UserName = "ilmt_admin", Password = "Stand-in-1", AuthType = "UPP" }.FactorAPITaskDTO();
            var extractor = new RESTfulAPIExtractor();
            extractor.ExtractorEventHandle += e => { };

            extractor.InvokeILMTTask(config, dto, HelperClient.TestILMTConnection(config, dto), zip, new System.Threading.CancellationTokenSource());

            // Only the two rows with parent_id 101 remain, under a single header line.
            Assert.Equal(new[] { "\"ResourceID\",\"Name\"", "\"101\",\"web-01\"", "\"101\",\"web-02\"" }, ReadCsv(zip, "Pass-Through_A.csv"));
        }

        [Fact]
        public void WrongPasswordGetsNoTokenAndWritesNoZip()
        {
            var folder = Folder();
            var config = Config(folder);
            var task = Path.Combine(folder, "task.xml");
            File.WriteAllText(task, $@"<ExtractorTask Enabled=""1"">
  <ZipOutputRule Enabled=""1"" ZipOutputDirectory=""{folder}"" ZipOutputName=""ilmt.zip"" />
  <SchemaRule Enabled=""1"" SchemaFilePath=""{config}"" />
  <ILMTRESTfulAPIAction Enabled=""1"" Uri=""{Url}"" UserName=""ilmt_admin"" Password=""wrong"" AuthType=""UPP"" />
</ExtractorTask>");

            // TestILMTConnection returns null when the token request with these credentials fails.
            Assert.Null(HelperClient.TestILMTConnection(config, new ILMTRESTfulAPIAction { Uri = Url, UserName = "ilmt_admin", Password = "wrong", AuthType = "UPP" }.FactorAPITaskDTO()));
            // The task file is run as a command-line argument would be, so the wrong password is
            // read from its ILMTRESTfulAPIAction.
            soldera.Extractor.Util.GeneralResAdapter.ConsoleActivator(new[] { task });
            // Only zip files are counted, so ilmt.xml and task.xml written earlier in this folder
            // do not affect the check.
            Assert.Empty(Directory.GetFiles(folder, "*.zip"));
        }
    }
}
