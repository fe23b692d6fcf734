/*
 * Runs RESTfulAPIExtractor.InvokeStreamTask against a local HTTP server on port 18082 and checks
 * the Computer.csv in the zip it writes. Setup writes an empty queries file and a rest.config and
 * returns the zip path; an optional script element is spliced into the table mapping. The
 * Connection JSON of rest.config holds the computer list path and a script that turns the list
 * into one URI per computer. Run builds the task from a RESTfulAPIAction with host and credentials
 * and invokes the extractor. A wrong password surfaces as an exception whose inner message holds
 * 401.
 */
using System;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using soldera.Extractor.DTO;
using soldera.Extractor.RESTfulAPITask;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// The RESTful source through RESTfulAPIExtractor.InvokeStreamTask, against the REST XML
    /// stand-in that .ci/api-servers.sh starts on 127.0.0.1:18082 (stubs/rest-xml/sample).
    /// </summary>
    public class RestfulTests
    {
        static string Setup(out string config, string script = "")
        {
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // HUB01 in the connection JSON points at this file.
            File.WriteAllText(Path.Combine(folder, "queries.config"), "<Queries />");
            // The connection names the computer list and the script that turns it into one URI per
            // computer; the task's Uri and credentials are merged into it.
            config = Path.Combine(folder, "rest.config");
            // GetComputerIdList compiles to a Func that reads every id element of the computer
            // list and returns list + "/id/" + id for each, so ids 1, 2 and 3 give three URIs. The
            // mapping then writes ResourceID, Name, SerialNumber and Model per computer; in the
            // expected output, ResourceID counts 1, 2, 3.
            File.WriteAllText(config, @"<configuration><PuzzleTransformConfig OutGoingRowCountInBatch=""1000"" OutGoingRowTiggerByShapeSize=""10000"" OutGoingFileCountInBatch=""20"" InputParallelOptions=""1"" OutputParallelOptions=""1"">
  <Connection><![CDATA[{""Context"":null,""GetWriteHandler"":null,""FactorWebClient"":null,""HUB01"":""" + Path.Combine(folder, "queries.config") + @""",""ApiPathComputers"":""JSSResource/computers"",
""GetComputerIdList"":""<ScriptConfig Assemblies='System.dll,System.Core.dll,System.Xml.dll' Usings='using System;using System.Collections.Generic;using System.Xml;'><Code>/**<!*/[CDATA[return new Func<XmlReader, string, string[]>((reader, list) => { var uris = new List<string>(); while (reader.ReadToFollowing(\""id\"")) uris.Add(list + \""/id/\"" + reader.ReadElementContentAsString()); return uris.ToArray(); })]/**]>*/</Code></ScriptConfig>""}]]></Connection>
  <Mapping><Tables><TableMapConfig Name=""Computer"">" + script + @"<Fields>
    <FieldMapConfig Source=""@SrcUriIndex1Based"" Desire=""ResourceID"" /><FieldMapConfig Source=""name"" Desire=""Name"" /><FieldMapConfig Source=""serial_number"" Desire=""SerialNumber"" /><FieldMapConfig Source=""model_identifier"" Desire=""Model"" />
  </Fields></TableMapConfig></Tables></Mapping>
  <Schema CloseChild=""1"" CloseSingleElement=""1"" TrimNameAtPostRead=""1"" TrimValueAtPostRead=""1"" />
</PuzzleTransformConfig></configuration>");
            // The extractor creates this zip; Setup only picks its path in the same folder.
            return Path.Combine(folder, "rest.zip");
        }

        static void Run(string config, string password, string zip)
        {
            var extractor = new RESTfulAPIExtractor();
            // An empty handler is subscribed so the event has a listener; nothing it raises is
            // checked.
            extractor.ExtractorEventHandle += e => { };
            var action = new RESTfulAPIAction { Uri = "http://127.0.0.1:18082/", UserName = "rest_user", Password = password };
            // A new CancellationTokenSource that is never cancelled lets the task run to its end.
            extractor.InvokeStreamTask(config, action.FactorAPITaskDTO(), zip, new CancellationTokenSource());
        }

        // Three computers in one batch: more than the two connections a host is allowed at a time.
        [Fact]
        public void RestfulTaskWritesOneRowPerComputerIntoTheZip()
        {
            string config;
            var zip = Setup(out config);

            Run(config, "Stand-in-1", zip);

            // The CSV is compared after dropping a byte order mark, turning CRLF into LF and
            // trimming, so only content and row order count; rows must appear for computers 1 to 3
            // in order.
            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("Computer.csv"))))
                Assert.Equal("\"ResourceID\",\"Name\",\"SerialNumber\",\"Model\"\n\"1\",\"mac-01\",\"C02XK1ABJG5H\",\"MacBookPro16,1\"\n\"2\",\"mac-02\",\"FVFH3LQ2Q6L4\",\"Mac14,2\"\n\"3\",\"mac-03\",\"H4TK9QX2M1NP\",\"Mac15,3\"",
                    reader.ReadToEnd().Trim('\uFEFF').Replace("\r\n", "\n").Trim());
        }

        [Fact]
        public void InlineScriptWithTheConfigMacrosCompilesAgainstTheEngine()
        {
            string config;
            // The RowDirector script upper-cases each row's name, so mac-01 comes out as MAC-01.
            // The markers in its Assemblies and Usings attributes have to resolve for the script
            // to compile.
            var zip = Setup(out config, @"<RowDirectorScript Assemblies=""System.dll,/***&lt;ColliderAssembly01*1*&gt;***/X/***&lt;/ColliderAssembly01*1*&gt;***/"" Usings=""using /***&lt;ColliderNamespace01*1*&gt;***/X/***&lt;/ColliderNamespace01*1*&gt;***/.AbstractCollider;"">
<Code><![CDATA[return new PuzzleBox.RowDirector((row, box, clusterStatus, sourceStatus, falloutRow) => { row.ShapeValueMap[""name""] = row.ShapeValueMap[""name""].ToUpper(); return new[] { row }; })]]></Code></RowDirectorScript>");

            Run(config, "Stand-in-1", zip);

            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("Computer.csv"))))
                Assert.Contains("\"1\",\"MAC-01\"", reader.ReadToEnd());
        }

        [Fact]
        public void WrongPasswordEndsWithTheOpenReadMessage()
        {
            string config;
            var zip = Setup(out config);

            // Assert.Throws matches the exact type, so the HTTP failure must arrive as a plain
            // Exception, not a subclass.
            var error = Assert.Throws<Exception>(() => Run(config, "wrong", zip));

            Assert.Equal("OpenRead for stream", error.Message);
            // The inner exception carries the HTTP status, 401 for refused credentials.
            Assert.Contains("401", error.InnerException.Message);
        }
    }
}
