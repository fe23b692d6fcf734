/*
 * Feeds JSON files to JsonExtractor.InvokeTask and checks the CSVs in the zip it writes. The
 * constructor gives each test its own temp folder with an in folder and a placeholder schema.xml,
 * and Dispose deletes that folder. Run writes name and content pairs into in, runs the task into
 * out.zip and unpacks it into out. The inputs cover a JSON array, one object per line, output
 * names that differ from file names, and a malformed file.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using soldera.Extractor.Tanium;
using Xunit;

namespace Extractor.Tests
{
    public class TaniumTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test its own folder, since xUnit creates a new instance of the class
        /// for every test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "TaniumTests_" + Guid.NewGuid().ToString("N"));

        public TaniumTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "in"));
            // The schema file is copied into the zip as queries.txt, as the first test checks.
            File.WriteAllText(Path.Combine(dir, "schema.xml"), "<schema/>");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Runs the Tanium task on the given files and returns the zip's folder.</summary>
        private string Run(params string[] nameAndJson)
        {
            // Arguments come in pairs of file name then content, so the count must be even.
            for (int i = 0; i < nameAndJson.Length; i += 2)
                File.WriteAllText(Path.Combine(dir, "in", nameAndJson[i]), nameAndJson[i + 1]);
            var extractor = new JsonExtractor();
            extractor.ExtractorEventHandle += e => { };
            extractor.InvokeTask(Path.Combine(dir, "in"), Path.Combine(dir, "schema.xml"), Path.Combine(dir, "out.zip"));
            // A null file filter unpacks every entry.
            new FastZip().ExtractZip(Path.Combine(dir, "out.zip"), Path.Combine(dir, "out"), null);
            return Path.Combine(dir, "out");
        }

        [Fact]
        public void TaskWritesOneCsvPerTable()
        {
            // System.json mixes Name and name and sets Active and Obsolete on one row each. The
            // expected output shows name matched regardless of case, missing text columns left
            // empty, and booleans written as 1 or 0, with a missing boolean as 0.
            var output = Run(
                "System.json", "[\n {\"ResourceID\": \"1\", \"Name\": \"host1\", \"Active\": 1},\n {\"ResourceID\": \"2\", \"name\": \"host2\", \"Obsolete\": true}\n]",
                "AddRemove.json", "{\"ResourceID\":\"1\",\"ADDREMOVE_KEY\":\"K1\",\"InstallDate\":\"2024-01-02\",\"DisplayName\":\"Editor\",\"Version\":\"1.0\"}\n"
                                + "{\"ResourceID\":\"2\",\"ADDREMOVE_KEY\":\"K1\",\"InstallDate\":\"2024-02-03\",\"DisplayName\":\"Editor\",\"Version\":\"1.0\"}\n"
                                + "{\"ResourceID\":\"2\",\"ADDREMOVE_KEY\":\"K2\",\"InstallDate\":\"2024-03-04\",\"DisplayName\":\"Viewer\",\"Version\":\"2.1\"}\n");

            Assert.Equal(new[] { "\"ResourceID\",\"AD_Site\",\"User_Domain\",\"User_Name\",\"Name\",\"Domain\",\"Active\",\"Obsolete\"",
                                 "\"1\",\"\",\"\",\"\",\"host1\",\"\",\"1\",\"0\"",
                                 "\"2\",\"\",\"\",\"\",\"host2\",\"\",\"0\",\"1\"" },
                         File.ReadAllLines(Path.Combine(output, "System.csv")));
            // AddRemove.json, one object per line, feeds two tables: AddRemove_AH keeps one row
            // per host and key with its install date, and AddRemove_AU one row per distinct key,
            // so K1, seen on two hosts, appears once.
            Assert.Equal(new[] { "\"1\",\"\",\"K1\",\"2024-01-02\"", "\"2\",\"\",\"K1\",\"2024-02-03\"", "\"2\",\"\",\"K2\",\"2024-03-04\"" },
                         File.ReadAllLines(Path.Combine(output, "AddRemove_AH.csv")).Skip(1));
            Assert.Equal(new[] { "\"Editor\",\"\",\"1.0\",\"K1\"", "\"Viewer\",\"\",\"2.1\",\"K2\"" },
                         File.ReadAllLines(Path.Combine(output, "AddRemove_AU.csv")).Skip(1));
            Assert.Equal("<schema/>", File.ReadAllText(Path.Combine(output, "queries.txt")));
        }

        [Fact]
        public void MalformedFileKeepsRowsBeforeTheError()
        {
            // The second object in System.json has an unquoted value. Only the row before it
            // reaches the CSV and row 3 after it is lost too, while PCMemory.json is read in full.
            var output = Run(
                "System.json", "[{\"ResourceID\":\"1\",\"Name\":\"ok\"},\n{\"ResourceID\":\"2\",\"Name\": broken},\n{\"ResourceID\":\"3\",\"Name\":\"late\"}]",
                "PCMemory.json", "[{\"ResourceID\":\"1\",\"TotalPhysicalMemory0\":8192},{\"ResourceID\":\"2\",\"TotalPhysicalMemory0\":\"4096\"}]");

            Assert.Equal(new[] { "\"1\",\"\",\"\",\"\",\"ok\",\"\",\"0\",\"0\"" }, File.ReadAllLines(Path.Combine(output, "System.csv")).Skip(1));
            // PCMemory.json goes to GS_X86_PC_MEMORY.csv, and the number 8192 and the string
            // "4096" are written alike.
            Assert.Equal(new[] { "\"1\",\"8192\"", "\"2\",\"4096\"" }, File.ReadAllLines(Path.Combine(output, "GS_X86_PC_MEMORY.csv")).Skip(1));
        }
    }
}
