/*
 * Drives ExtractorConsole.RunCmd and GeneralResAdapter.ConsoleActivator end to end against live
 * MySQL and PostgreSQL databases, then opens the zip they produce and checks the CSV inside. Each
 * test recreates its table through Run and writes a minimal XML config with Config into a fresh
 * folder from Folder. It then runs the extractor with command-line switches or a task file and
 * reads the single zip back with ReadCsv. The helpers and constants are internal because FtpTests
 * reuses them.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using MySqlConnector;
using Npgsql;
using soldera.Extractor;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// Console switches, relative output folders and task files against the MariaDB and
    /// PostgreSQL test databases that .ci/run starts (database extractor_test, user extractor).
    /// </summary>
    public class DatabaseExtractTests
    {
        /// <summary>
        /// Login and database name shared by both servers; FtpTests imports them through a using
        /// static.
        /// </summary>
        internal const string User = "extractor", Password = "extractor_pw", Catalog = "extractor_test";

        /// <summary>
        /// The connection passed in is disposed here, so callers hand over a new one each time; the
        /// whole sql text, several statements, goes through one ExecuteNonQuery.
        /// </summary>
        internal static void Run(DbConnection connection, string sql)
        {
            using (connection)
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        internal static string Folder()
        {
            // A GUID-named folder under the temp path keeps each test's config, zip and CSV apart
            // from every other run; nothing deletes these folders afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string Config(string folder, string type, string table, string sql)
        {
            var path = Path.Combine(folder, type + ".config");
            // The sql text goes into the element as it is, so callers pass queries without
            // XML-special characters such as < or &.
            File.WriteAllText(path, $"<configuration><Connection Type=\"{type}\" /><Tables><Table TableType=\"{table}\"><SQL>{sql}</SQL></Table></Tables></configuration>");
            return path;
        }

        static string[] ReadCsv(string zipFolder, string entryName)
        {
            // Single() throws when the folder holds no zip or more than one, so the read also
            // checks that the extractor wrote exactly one archive.
            var zip = Directory.GetFiles(zipFolder, "*.zip").Single();
            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry(entryName))))
            {
                // A byte order mark is trimmed, both CRLF and LF endings split the text, and blank
                // lines are dropped, so the lines compare the same whichever ending the extractor
                // writes.
                return reader.ReadToEnd().Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void MariaDbTableIsExtractedWithItsListedColumnEncrypted()
        {
            Run(new MySqlConnection($"Server=127.0.0.1;Database={Catalog};User ID={User};Password={Password}"),
                "DROP TABLE IF EXISTS users; CREATE TABLE users (id INT, name VARCHAR(20), password VARCHAR(20)); INSERT INTO users VALUES (1, 'alice', 'secret1'), (2, 'bob', 'secret2');");
            var folder = Folder();
            var config = Config(folder, "Mysql", "users", "SELECT id, name, password FROM users ORDER BY id");

            var exitCode = ExtractorConsole.RunCmd(new[] { "-X", config, "-O", folder, "-F", "my.zip", "-H", "127.0.0.1", "-PT", "3306", "-C", Catalog, "-U", User, "-P", Password });

            Assert.Equal(0, exitCode);
            var lines = ReadCsv(folder, "users.csv");
            Assert.Equal("\"id\",\"name\",\"password\"", lines[0]);
            // A header plus two data rows.
            Assert.Equal(3, lines.Length);
            // Only the start of row 1 is fixed; the rest is the encrypted password, whose exact
            // text is not checked.
            Assert.StartsWith("\"1\",\"alice\",\"", lines[1]);
            // torsatra.encryption.config beside the program lists users.password.
            Assert.DoesNotContain("secret1", lines[1]);
        }

        // MaxLine="2" over three rows: each part keeps its own rows, and the listed column is
        // encrypted in the second part too.
        [Fact]
        public void MaxLineSplitsTheTableIntoPartsThatKeepTheirOwnRows()
        {
            Run(new MySqlConnection($"Server=127.0.0.1;Database={Catalog};User ID={User};Password={Password}"),
                "DROP TABLE IF EXISTS users; CREATE TABLE users (id INT, password VARCHAR(20)); INSERT INTO users VALUES (1, 'secret1'), (2, 'secret2'), (3, 'secret3');");
            var folder = Folder();
            var config = Config(folder, "Mysql", "users", "SELECT id, password FROM users ORDER BY id");
            // MaxLine="2" is added to the Table element after Config wrote it, since Config takes
            // no parameter for it.
            File.WriteAllText(config, File.ReadAllText(config).Replace("TableType=\"users\"", "TableType=\"users\" MaxLine=\"2\""));

            Assert.Equal(0, ExtractorConsole.RunCmd(new[] { "-X", config, "-O", folder, "-H", "127.0.0.1", "-PT", "3306", "-C", Catalog, "-U", User, "-P", Password }));
            // users.csv holds the header and ids 1 and 2; the third row goes to users_1.csv.
            Assert.Equal(new[] { "\"1\"", "\"2\"" }, ReadCsv(folder, "users.csv").Skip(1).Select(l => l.Split(',')[0]));
            var second = ReadCsv(folder, "users_1.csv");
            // Two lines: the second part repeats the header before row 3.
            Assert.Equal(2, second.Length);
            Assert.StartsWith("\"3\",\"", second[1]);
            Assert.DoesNotContain("secret3", second[1]);
        }

        [Fact]
        public void RelativeOutputFolderGetsTheCsvIntoTheZip()
        {
            Run(new MySqlConnection($"Server=127.0.0.1;Database={Catalog};User ID={User};Password={Password}"),
                "DROP TABLE IF EXISTS relative_out; CREATE TABLE relative_out (id INT); INSERT INTO relative_out VALUES (3);");
            var folder = Folder();
            var config = Config(folder, "Mysql", "relative_out", "SELECT id FROM relative_out");
            var cwd = Environment.CurrentDirectory;
            // The output folder is passed as a bare folder name, resolved against the current
            // directory. That directory is set to the folder's parent for the call and restored in
            // finally, so later tests see the old one.
            Environment.CurrentDirectory = Path.GetDirectoryName(folder);
            try
            {
                Assert.Equal(0, ExtractorConsole.RunCmd(new[] { "-X", config, "-O", Path.GetFileName(folder), "-H", "127.0.0.1", "-PT", "3306", "-C", Catalog, "-U", User, "-P", Password }));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.Equal(new[] { "\"id\"", "\"3\"" }, ReadCsv(folder, "relative_out.csv"));
        }

        [Fact]
        public void PostgresTableIsExtractedIntoTheZip()
        {
            Run(new NpgsqlConnection($"Host=127.0.0.1;Database={Catalog};Username={User};Password={Password}"),
                "DROP TABLE IF EXISTS items; CREATE TABLE items (id int, label text); INSERT INTO items VALUES (1, 'x'), (2, 'y');");
            var folder = Folder();
            var config = Config(folder, "POSTGRES", "items", "SELECT id, label FROM items ORDER BY id");

            var exitCode = ExtractorConsole.RunCmd(new[] { "-X", config, "-O", folder, "-H", "127.0.0.1", "-PT", "5432", "-C", Catalog, "-U", User, "-P", Password });

            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { "\"id\",\"label\"", "\"1\",\"x\"", "\"2\",\"y\"" }, ReadCsv(folder, "items.csv"));
        }

        [Fact]
        public void TaskFileWithDbActionRunsTheExtract()
        {
            Run(new MySqlConnection($"Server=127.0.0.1;Database={Catalog};User ID={User};Password={Password}"),
                "DROP TABLE IF EXISTS tasks; CREATE TABLE tasks (id INT); INSERT INTO tasks VALUES (7);");
            var folder = Folder();
            var config = Config(folder, "Mysql", "tasks", "SELECT id FROM tasks");
            var task = Path.Combine(folder, "task.xml");
            // The task file carries the output folder, zip name, schema path and login as
            // attributes instead of switches; both paths are inserted as they are.
            File.WriteAllText(task, $@"<ExtractorTask Enabled=""1"">
  <ZipOutputRule Enabled=""1"" ZipOutputDirectory=""{folder}"" ZipOutputName=""task.zip"" />
  <SchemaRule Enabled=""1"" SchemaFilePath=""{config}"" />
  <DBAction Enabled=""1""><DatabaseLogin Enabled=""1"" HostName=""127.0.0.1"" Catalog=""{Catalog}"" PortNumber=""3306"" IntegratedLogin=""0"" LoginUserName=""{User}"" LoginPassword=""{Password}"" /></DBAction>
</ExtractorTask>");

            // ConsoleActivator receives the task file path as its only argument.
            var exitCode = GeneralResAdapterStart(task);

            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { "\"id\"", "\"7\"" }, ReadCsv(folder, "tasks.csv"));
        }

        static int GeneralResAdapterStart(params string[] args)
        {
            return soldera.Extractor.Util.GeneralResAdapter.ConsoleActivator(args);
        }

        [Fact]
        public void UnknownSwitchPrintsTheUsageAndFails()
        {
            // Console output goes to a StringWriter so the usage text can be read, and it is
            // restored in finally so later tests write to the real console again.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // An unknown switch gives exit code 1, unlike the 0 for success here and the 2 for
                // a refused FTP login in FtpTests.
                Assert.Equal(1, ExtractorConsole.RunCmd(new[] { "-NOSUCH" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Only the -X switch is looked for in the usage text.
            Assert.Contains("-X", output.ToString());
        }
    }
}
