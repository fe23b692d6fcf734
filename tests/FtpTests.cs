/*
 * Runs the extractor with an upload transport and checks that the zip lands in the server user's
 * SMS folder. That folder is read straight from the local file system because the servers run on
 * this machine. A wrong password must give exit code 2 and no file. The download test seeds Result
 * with two zips, runs -RS -UZ -DEL, and expects the unzipped CSVs locally and an empty Result
 * folder.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using MySqlConnector;
using soldera.Extractor;
using Xunit;
using static Extractor.Tests.DatabaseExtractTests;

namespace Extractor.Tests
{
    /// <summary>
    /// Uploads and results downloads against the FTP (vsftpd) and SFTP (openssh) servers that
    /// .ci/ftp-servers.sh starts on 127.0.0.1, user extractor, with the folders SMS (upload) and
    /// Result (download).
    /// </summary>
    public class FtpTests
    {
        /// <summary>
        /// Local path of the server user's home, valid only while the servers run on this machine.
        /// </summary>
        const string Home = "/home/extractor";

        /// <summary>
        /// Builds a one-row uploads table and its config the way DatabaseExtractTests does, then
        /// runs the extract with -T, -TU and -TP added and returns RunCmd's exit code.
        /// </summary>
        static int Extract(string transport, string ftpPassword, string zipName)
        {
            Run(new MySqlConnection($"Server=127.0.0.1;Database={Catalog};User ID={User};Password={Password}"),
                "DROP TABLE IF EXISTS uploads; CREATE TABLE uploads (id INT); INSERT INTO uploads VALUES (1);");
            var folder = Folder();
            var config = Config(folder, "Mysql", "uploads", "SELECT id FROM uploads");
            return ExtractorConsole.RunCmd(new[] { "-X", config, "-O", folder, "-F", zipName, "-H", "127.0.0.1", "-PT", "3306", "-C", Catalog, "-U", User, "-P", Password,
                                                   "-T", transport, "-TU", "extractor", "-TP", ftpPassword });
        }

        [Theory]
        [InlineData("FTP")]
        [InlineData("SFTP")]
        public void ExtractIsUploadedIntoTheSmsFolder(string transport)
        {
            // A GUID in the name keeps this upload apart from files left in SMS by earlier runs
            // and by the other transport.
            var zipName = transport + Guid.NewGuid().ToString("N") + ".zip";

            Assert.Equal(0, Extract(transport, "extractor", zipName));

            Assert.True(File.Exists(Path.Combine(Home, "SMS", zipName)));
        }

        [Fact]
        public void RefusedLoginUploadsNothing()
        {
            var zipName = "refused" + Guid.NewGuid().ToString("N") + ".zip";

            // Exit code 2 marks the refused login, distinct from the 1 given for a bad switch.
            Assert.Equal(2, Extract("FTP", "wrong", zipName));

            Assert.False(File.Exists(Path.Combine(Home, "SMS", zipName)));
        }

        [Fact]
        public void ResultsAreDownloadedUnzippedAndDeletedOnTheServer()
        {
            foreach (var name in new[] { "first", "second" })
            {
                // Each zip is written straight into the server's Result folder on disk and holds
                // one CSV whose content is its own name: first.zip holds first.csv containing
                // first.
                using (var zip = new ZipOutputStream(File.Create(Path.Combine(Home, "Result", name + ".zip"))))
                {
                    zip.PutNextEntry(new ZipEntry(name + ".csv"));
                    // name.Length works as the byte count because ASCII gives one byte per
                    // character.
                    zip.Write(System.Text.Encoding.ASCII.GetBytes(name), 0, name.Length);
                }
            }
            var folder = Folder();

            Assert.Equal(0, ExtractorConsole.RunCmd(new[] { "-RS", "-UZ", "-DEL", "-O", folder, "-T", "FTP", "-TU", "extractor", "-TP", "extractor" }));

            Assert.Equal("first", File.ReadAllText(Path.Combine(folder, "first.csv")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "second.csv")));
            // -DEL is expected to leave nothing in Result on the server.
            Assert.Empty(Directory.GetFiles(Path.Combine(Home, "Result")));
        }
    }
}
