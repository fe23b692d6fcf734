/*
 * Drives the extractor's main form through its named controls and checks what they show or
 * produce. OnWindow builds the form on its own STA thread, shows it, runs the test body and
 * rethrows any failure on the test thread. Find locates a control by name anywhere in the form's
 * control tree. FillMySqlPanel writes a config file and fills the database panel. Each test then
 * sets or leaves the host, presses a button, and checks the log box, the error provider or the zip
 * written to the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using MySqlConnector;
using soldera.Extractor;
using soldera.Extractor.DBType;
using Xunit;

namespace Extractor.Tests
{
    /// <summary>
    /// The main window, shown on the display the tests run under (xvfb-run), driven through
    /// its own controls on a thread of its own.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment, so body runs on a new STA thread and
        /// the caller blocks until it ends. An exception left unhandled on that thread would end
        /// the process rather than fail the test. It is therefore caught there, and rethrown here
        /// wrapped around its full text, stack included. The form is disposed in every case.
        /// </summary>
        static void OnWindow(Action<ExtractorWinForm> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                // The form is created inside the thread so that it and its controls are made and
                // used on the same thread. Its constructor gets null as its only argument.
                var form = new ExtractorWinForm(null);
                try
                {
                    form.Show();
                    // Pumps the messages queued by Show, so the form has handled them before the
                    // body touches its controls.
                    Application.DoEvents();
                    body(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    form.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits for the thread to end, so error is read only after the thread is done
            // writing it.
            thread.Join();
            if (error != null)
                throw new Exception(error.ToString());
        }

        static T Find<T>(Control form, string name) where T : Control
        {
            // The true argument searches nested controls too. Single throws when no control, or
            // more than one, has the name, so a renamed or duplicated control fails the test here.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The database panel on MYSQL, filled for the test database except for the host.
        /// </summary>
        static string FillMySqlPanel(Control form)
        {
            // Each call gets a new folder named by a GUID under the temp path. The same folder
            // holds the config and receives the zip, which keeps tests from seeing each other's
            // output.
            var folder = Path.Combine(Path.GetTempPath(), "extractor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var config = Path.Combine(folder, "win.config");
            // The config names a Mysql connection and one table, winrows, read in id order. That
            // is the table DatabaseRunFromTheStartButtonWritesTheZip creates before it opens the
            // form.
            File.WriteAllText(config, "<configuration><Connection Type=\"Mysql\" /><Tables><Table TableType=\"winrows\"><SQL>SELECT id, name FROM winrows ORDER BY id</SQL></Table></Tables></configuration>");
            // Regular is the source whose panel is dbPanel, per the mapping in
            // SelectingASourceShowsOnlyItsPanel.
            Find<ComboBox>(form, "sourceBox").SelectedItem = "Regular";
            Find<ComboBox>(form, "dbTypeBox").SelectedItem = "MYSQL";
            Find<TextBox>(form, "textBoxCatalog").Text = "extractor_test";
            Find<TextBox>(form, "txtSQLUID").Text = "extractor";
            Find<TextBox>(form, "txtSQLPassword").Text = "extractor_pw";
            // tbSchema takes the path of the config file, and tbOutput the folder the zip goes to.
            // The folder is returned so callers can look for the zip.
            Find<TextBox>(form, "tbSchema").Text = config;
            Find<TextBox>(form, "tbOutput").Text = folder;
            Find<TextBox>(form, "tbCompany").Text = "Acme";
            return folder;
        }

        [Fact]
        public void SelectingASourceShowsOnlyItsPanel()
        {
            // Each source name is mapped to the one panel expected to be visible for it.
            var panels = new Dictionary<string, string> { { "GZipXML", "xsfPanel" }, { "RESTful", "apiPanel" }, { "JSON", "jsonPanel" }, { "SOAP", "soapPanel" }, { "Regular", "dbPanel" } };
            OnWindow(form =>
            {
                foreach (var source in panels.Keys)
                {
                    Find<ComboBox>(form, "sourceBox").SelectedItem = source;
                    Application.DoEvents();
                    // Collects every listed panel that is visible and expects exactly the one for
                    // this source. A panel still showing from the previous selection therefore
                    // fails the test too.
                    Assert.Equal(new[] { panels[source] }, panels.Values.Where(panel => Find<Panel>(form, panel).Visible));
                }
            });
        }

        [Fact]
        public void AthenaPanelFillsItsHostAndItsBoxEnablesItsFields()
        {
            OnWindow(form =>
            {
                // The Athena fields sit on an AWSDatabaseCtrl. Messages are pumped after the type
                // change so that panel is shown and laid out before it is measured.
                Find<ComboBox>(form, "dbTypeBox").SelectedItem = "ATHENA";
                Application.DoEvents();
                var panel = Find<AWSDatabaseCtrl>(form, "AWSDatabaseCtrl");
                var database = Find<TextBox>(form, "textAthenaDatabase");
                // Width must be at least 1 and no more than the parent's client width, so the
                // panel is shown and fits inside its host.
                Assert.InRange(panel.Width, 1, panel.Parent.ClientSize.Width);
                // Maps the point at the database box's left edge, one box height below its top, to
                // screen coordinates and then into the panel's. The check requires the panel's
                // client area to reach down to the bottom of that box.
                Assert.True(panel.ClientRectangle.Contains(panel.PointToClient(database.PointToScreen(new System.Drawing.Point(0, database.Height)))));
                Assert.True(Find<CheckBox>(form, "cbAWSAthenaConnection").Enabled);
                Find<CheckBox>(form, "cbAWSAthenaConnection").Checked = true;
                // The check box starts enabled, and checking it must enable the database field.
                Assert.True(database.Enabled);
            });
        }

        [Fact]
        public void AthenaTestSignsInWithThePanelsDirectoryPassword()
        {
            // The only result answers Open's check query.
            AthenaTests.ResetMoto(new[] { new[] { "instanceid" } });
            OnWindow(form =>
            {
                // Active Directory sign-in is chosen and the connection box checked before the
                // fields are filled. Index 1 selects the second entry in the region list.
                Find<ComboBox>(form, "dbTypeBox").SelectedItem = "ATHENA";
                Find<RadioButton>(form, "rbActiveDirectory").Checked = true;
                Find<CheckBox>(form, "cbAWSAthenaConnection").Checked = true;
                Find<ComboBox>(form, "selAWSRegions").SelectedIndex = 1;
                // The sign-in values are shared with ADSignInTests, and the database and result
                // location are plain literals.
                var fields = new Dictionary<string, string> { { "textADURL", ADSignInTests.SignInUrl }, { "textADUserName", ADSignInTests.User }, { "textADPassword", ADSignInTests.VaultPassword },
                    { "textADRoleARN", ADSignInTests.Role }, { "textADPrincipalARN", ADSignInTests.Principal }, { "textAthenaDatabase", "sales" }, { "textQueryResultLocation", "s3://results/" } };
                foreach (var field in fields)
                    Find<TextBox>(form, field.Key).Text = field.Value;

                // PerformClick runs the button's handler. DoEvents then lets queued messages run
                // before the log box is read.
                Find<Button>(form, "dbTest").PerformClick();
                Application.DoEvents();

                Assert.Contains("Database connection test successfully", Find<TextBox>(form, "logBox").Text);
            });
        }

        [Fact]
        public void DatabaseRunFromTheStartButtonWritesTheZip()
        {
            // Recreates winrows with two rows on the local server before the form opens, so the
            // expected CSV is known in full.
            using (var connection = new MySqlConnection("Server=127.0.0.1;Database=extractor_test;User ID=extractor;Password=extractor_pw"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "DROP TABLE IF EXISTS winrows; CREATE TABLE winrows (id INT, name VARCHAR(20)); INSERT INTO winrows VALUES (1, 'alice'), (2, 'bob');";
                command.ExecuteNonQuery();
            }
            OnWindow(form =>
            {
                var folder = FillMySqlPanel(form);
                Find<TextBox>(form, "textBoxHost").Text = "127.0.0.1";
                var start = Find<Button>(form, "dbStart");

                start.PerformClick();
                // Pumps messages every 20 ms until the start button is enabled again and a zip
                // exists in the folder, or 60 seconds pass. The loop itself never fails on a
                // timeout: if no zip appeared, the Single below throws.
                for (var until = DateTime.Now.AddSeconds(60); !(start.Enabled && Directory.GetFiles(folder, "*.zip").Any()) && DateTime.Now < until; Thread.Sleep(20))
                    Application.DoEvents();

                // The zip's name starts with the company typed into tbCompany, followed by an
                // underscore.
                using (var zip = new ZipFile(Directory.GetFiles(folder, "Acme_*.zip").Single()))
                using (var reader = new StreamReader(zip.GetInputStream(zip.GetEntry("winrows.csv"))))
                {
                    // The CSV may begin with a byte-order mark and may use either line ending.
                    // Trimming the mark and splitting on both leaves the quoted header and the two
                    // rows in id order.
                    Assert.Equal(new[] { "\"id\",\"name\"", "\"1\",\"alice\"", "\"2\",\"bob\"" }, reader.ReadToEnd().Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                }
                Assert.Contains("winrows", Find<TextBox>(form, "logBox").Text);
            });
        }

        // The output box's check before a start: a rooted path in a missing folder is refused, not retried without end.
        [Fact]
        public void OutputInAMissingFolderIsRefused()
        {
            // The output path sits in a GUID-named folder under temp that is never created.
            Assert.False(soldera.Extractor.DTO.ZipOutputRule.TryResolveOutput("Acme_{0}.zip", new soldera.Extractor.DTO.ZipOutputRule(), Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out.zip")));
        }

        [Fact]
        public void EmptyHostShowsItsErrorAndStartsNothing()
        {
            OnWindow(form =>
            {
                var folder = FillMySqlPanel(form);
                var start = Find<Button>(form, "dbStart");

                start.PerformClick();
                Application.DoEvents();

                // errorProvider1 is a private instance field of BDTypeCtrl, read by reflection
                // from the host box's parent. The parent must therefore be a BDTypeCtrl, or
                // GetValue throws.
                var errors = (ErrorProvider)typeof(BDTypeCtrl).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<TextBox>(form, "textBoxHost").Parent);
                Assert.Equal("You must enter a host name ...", errors.GetError(Find<TextBox>(form, "textBoxHost")));
                // Start is still enabled and no zip was written, so the run never began.
                Assert.True(start.Enabled);
                Assert.Empty(Directory.GetFiles(folder, "*.zip"));
            });
        }
    }
}
