/*
 * Builds the whole main window in code and wires each source to its back end. Five panels share
 * one position, so GeneralResAdapter, with one resolver per source, decides which one shows by
 * visibility; the database panel also goes through DBResAdapter, which holds a list-bound and a
 * direct-typed resolver reading this form's controls. Test buttons run on the window thread inside
 * RunTest, which logs any exception; start buttons go through Run, which validates input, resolves
 * the zip output into zipOutputRule, disables the button and runs the work on a pool thread. Log
 * posts every line back to the window thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOLDERALog;
using soldera.Extractor.DBResResolve;
using soldera.Extractor.DBType;
using soldera.Extractor.DTO;
using soldera.Extractor.Ftp;
using soldera.Extractor.GeneralResResolve;
using soldera.Extractor.HPUDXSF;
using soldera.Extractor.I18N;
using soldera.Extractor.RESTfulAPISource;
using soldera.Extractor.RESTfulAPITask;
using soldera.Extractor.Tanium;
using soldera.Extractor.Util;
using torsatra.Common.Util;

namespace soldera.Extractor
{
    /// <summary>
    /// Main window: the source selector switches the panels through GeneralResAdapter; each panel's
    /// test and start buttons call the back end of its source, and progress goes to the log box.
    /// </summary>
    public class ExtractorWinForm : Form
    {
        private ComboBox sourceBox = new ComboBox { Name = "sourceBox", DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox tbSchema = new TextBox { Name = "tbSchema" };
        private TextBox tbOutput = new TextBox { Name = "tbOutput" };
        private TextBox tbCompany = new TextBox { Name = "tbCompany" };
        /// <summary>
        /// Read-only sink for every Log line from tests, extractors and failures.
        /// </summary>
        private TextBox logBox = new TextBox { Name = "logBox", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        private ComboBox dbTypeBox = new ComboBox { Name = "dbTypeBox", DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox schemaListBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private CheckBox cbFTP = new CheckBox { Text = "FTP", AutoSize = true };
        private CheckBox cbSFTP = new CheckBox { Text = "SFTP", AutoSize = true };
        private TextBox tbFtpUser = new TextBox();
        private TextBox tbFtpPassword = new TextBox { PasswordChar = '*' };
        private Label dbTitle = new Label { AutoSize = true };
        private Panel dbCtrlHost = new Panel { AutoScroll = true };
        /// <summary>
        /// Keys are the type names listed in dbTypeBox and handed to the direct-typed resolver;
        /// MYSQL, DB2 and POSTGRES share the server control with their own default ports.
        /// </summary>
        private IDictionary<string, BDTypeCtrl> dbCtrls = new Dictionary<string, BDTypeCtrl>();
        private XSFUserControl xsfCtrl = new XSFUserControl();
        private APISourceUserControl apiCtrl = new APISourceUserControl();
        private SOAPConnectUserControl soapCtrl = new SOAPConnectUserControl();
        private TextBox tbJsonInput = new TextBox();

        /// <summary>
        /// Assigned once in the constructor; the resolver lambdas read it later, when they run.
        /// </summary>
        private DBResAdapter dbResAdapter;
        private GeneralResAdapter generalResAdapter;

        public ExtractorWinForm(string extractorProjectPath)
        {
            Text = "Extractor";
            ClientSize = new Size(760, 700);
            AddRow(10, "Source:", sourceBox);
            AddRow(40, "Schema file:", tbSchema);
            AddRow(70, "Output:", tbOutput);
            AddRow(100, "Company name:", tbCompany);
            logBox.SetBounds(10, 470, 740, 220);
            Controls.Add(logBox);
            // The output box starts at the given project path.
            tbOutput.Text = extractorProjectPath;

            dbCtrls["ORACLE"] = new OracleDatabaseCtrl();
            dbCtrls["MSSQLSERVER"] = new SqlserverDatabaseCtrl();
            dbCtrls["MYSQL"] = new SqlserverDatabaseCtrl(3306);
            dbCtrls["DB2"] = new SqlserverDatabaseCtrl(50000);
            dbCtrls["POSTGRES"] = new SqlserverDatabaseCtrl(5432);
            dbCtrls["ATHENA"] = new AWSDatabaseCtrl { Dock = DockStyle.Top };
            // Windows authentication applies to SQL Server only, so the box is hidden on the other
            // server controls; Oracle and Athena use controls of their own.
            foreach (var type in new[] { "MYSQL", "DB2", "POSTGRES" })
            {
                ((SqlserverDatabaseCtrl)dbCtrls[type]).wacheckBox.Visible = false;
            }
            var dbContent = new Panel { Size = new Size(720, 290) };
            dbTitle.Location = new Point(0, 3);
            dbTypeBox.SetBounds(200, 0, 150, 20);
            schemaListBox.SetBounds(360, 0, 350, 20);
            var ftpTest = new Button { Text = "Test FTP", Bounds = new Rectangle(630, 27, 90, 23) };
            cbFTP.Location = new Point(0, 30);
            cbSFTP.Location = new Point(60, 30);
            tbFtpUser.SetBounds(200, 28, 150, 20);
            tbFtpPassword.SetBounds(450, 28, 150, 20);
            // Holds only the control of the selected database type; the type box's handler swaps
            // it.
            dbCtrlHost.SetBounds(0, 56, 720, 234);
            dbContent.Controls.AddRange(new Control[] { dbTitle, dbTypeBox, schemaListBox, cbFTP, cbSFTP, tbFtpUser, tbFtpPassword, ftpTest, dbCtrlHost,
                new Label { Text = "User:", Location = new Point(130, 31), AutoSize = true }, new Label { Text = "Password:", Location = new Point(370, 31), AutoSize = true } });
            Button dbTest, dbStart, xsfTest, xsfStart, apiTest, apiStart, jsonTest, jsonStart, soapTest, soapStart;
            // AddPanel puts every panel at the same bounds, so only visibility decides which
            // source's panel is seen.
            var dbPanel = AddPanel("db", dbContent, out dbTest, out dbStart);
            var xsfPanel = AddPanel("xsf", xsfCtrl, out xsfTest, out xsfStart);
            var apiPanel = AddPanel("api", apiCtrl, out apiTest, out apiStart);
            var jsonContent = new Panel { Size = new Size(720, 30) };
            jsonContent.Controls.Add(new Label { Text = "Input folder:", Location = new Point(0, 3) });
            tbJsonInput.SetBounds(110, 0, 500, 20);
            jsonContent.Controls.Add(tbJsonInput);
            var jsonPanel = AddPanel("json", jsonContent, out jsonTest, out jsonStart);
            var soapPanel = AddPanel("soap", soapCtrl, out soapTest, out soapStart);

            // The list-bound schemas stay hidden while DBResAdapter.IsDirectTypedConfig() holds.
            var schemaListBind = new DBResAdapter.InternalSchemaListBind();
            DBResAdapter.InternalSchemaListBind.OriginNameAsKey.BindComboBox(schemaListBox, schemaListBind);
            schemaListBox.DataSource = schemaListBind.GetSortedKeyList().ToList();
            // Passes the selected value to the bind as its selected key.
            schemaListBox.SelectedIndexChanged += (s, e) => schemaListBind.SetSelectedKey((string)schemaListBox.SelectedValue);
            // The list resolver's factory refers to dbResAdapter through a lambda, so it can name
            // the adapter still being built; the field is read only when the factory runs.
            dbResAdapter = new DBResAdapter(new ListBindResolver(
                key => new Extractor(() => dbResAdapter).FactorIDatabase(null, key),
                schemaListBox,
                schemaListBind,
                visible => schemaListBox.Visible = visible,
                title => dbTitle.Text = title,
                output => tbOutput.Text = output,
                () => tbOutput.Text,
                () => logBox,
                () => dbStart,
                () => ZipOutputRule.ResolveLabelFormat(tbCompany.Text)), new DirectTypedResolver(
                () => (string)dbTypeBox.SelectedItem,
                () => dbCtrls[(string)dbTypeBox.SelectedItem],
                () => tbSchema.Text,
                visible => dbPanel.Visible = visible,
                title => dbTitle.Text = title,
                output => tbOutput.Text = output,
                () => tbOutput.Text,
                () => logBox,
                () => dbStart,
                () => ZipOutputRule.ResolveLabelFormat(tbCompany.Text)));
            // The database source reuses dbResAdapter through DBResolver; the others only toggle
            // their panel and name the log box and their start button.
            generalResAdapter = new GeneralResAdapter(
                new GeneralResolver(visible => apiPanel.Visible = visible, () => logBox, () => apiStart),
                new GeneralResolver(visible => xsfPanel.Visible = visible, () => logBox, () => xsfStart),
                new GeneralResolver(visible => jsonPanel.Visible = visible, () => logBox, () => jsonStart),
                new DBResolver(dbResAdapter),
                new GeneralResolver(visible => soapPanel.Visible = visible, () => logBox, () => soapStart),
                null);

            dbTypeBox.SelectedIndexChanged += (s, e) =>
            {
                // Clearing first keeps a single type control in the host.
                dbCtrlHost.Controls.Clear();
                dbCtrlHost.Controls.Add(dbCtrls[(string)dbTypeBox.SelectedItem]);
                dbResAdapter.SetConnTitle(Resource.DatabaseConnectionType + ":");
            };
            dbTypeBox.Items.AddRange(new List<string>(dbCtrls.Keys).ToArray());
            // The handler is attached before this, so selecting the first type already shows its
            // control and sets the connection title.
            dbTypeBox.SelectedIndex = 0;
            sourceBox.Items.AddRange(Enum.GetNames(typeof(GeneralResAdapter.ResourceTypes)));
            // The source is selected before its handler is attached, so this initial choice does
            // not call ResolveResourceType.
            sourceBox.SelectedItem = GeneralResAdapter.GetResourceType().ToString();
            sourceBox.SelectedIndexChanged += (s, e) => generalResAdapter.ResolveResourceType(
                (GeneralResAdapter.ResourceTypes)Enum.Parse(typeof(GeneralResAdapter.ResourceTypes), (string)sourceBox.SelectedItem));

            dbTest.Click += (s, e) => RunTest(() =>
            {
                // Validation runs the Validating checks, such as the shown control's host check,
                // and stops the test on failure.
                if (!ValidateChildren())
                    return;
                // The session is opened only to prove the connection and is disposed at once; a
                // failure throws into RunTest, which logs it.
                using (var session = dbResAdapter.FactorIDatabase().GetSqlSession())
                {
                    session.Open();
                }
                Log(Resource.DBConnectionTestSuccess);
            });
            ftpTest.Click += (s, e) => RunTest(() =>
            {
                if (!FtpLoginGiven())
                    return;
                Log(cbSFTP.Checked ? Resource.CheckingSFTPServer : Resource.CheckingFTPServer);
                // The chosen client is wrapped in ExtractorFTPClient; SFTP wins when both boxes
                // are checked.
                FTP ftp = new ExtractorFTPClient(cbSFTP.Checked ? (FTP)new SFTPClient() : new FTPClient());
                ftp.Login(tbFtpUser.Text, tbFtpPassword.Text);
                string message;
                Log(ftp.TestWithMessage(out message) ? Resource.FtpTestSuccess : Resource.FtpTestFail + " " + message);
            });
            dbStart.Click += (s, e) =>
            {
                // The FTP login is required only when an upload box is checked.
                if ((cbFTP.Checked || cbSFTP.Checked) && !FtpLoginGiven())
                    return;
                // Run sets the zipOutputRule field before starting the task, so the lambda reads
                // the rule resolved from the output and company boxes.
                Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
                {
                    var extractor = new Extractor(() => dbResAdapter);
                    // Each report goes through ExtractorMessage to become a readable line.
                    extractor.ExtractorEventHandle += ev => Log(ExtractorMessage.Process(ev).Status);
                    extractor.ZipOutputRule = zipOutputRule;
                    extractor.FTP = cbFTP.Checked;
                    extractor.SFTP = cbSFTP.Checked;
                    extractor.FTPUsername = tbFtpUser.Text;
                    extractor.FTPPassword = tbFtpPassword.Text;
                    extractor.StartExtractor(dbResAdapter.FactorIDatabase());
                });
            };
            xsfTest.Click += (s, e) => RunTest(() => Log("Test connection: " + xsfCtrl.TestUIConnection(tbSchema.Text, new TORLENOExtractor().ReplaceConfigMacro)));
            xsfStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new TORLENOExtractor();
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                extractor.InvokeTask(tbSchema.Text, xsfCtrl.FactorAPITaskDTO(), zipOutputRule.InvokeOutputPath, extractor);
            });
            // An ILMT table config carries the Authentication section that HelperClient reads.
            Func<bool> isILMTSchema = () => System.Xml.Linq.XDocument.Load(tbSchema.Text).Descendants("Authentication").Any();
            // isILMTSchema loads the schema file on every call; a missing or malformed file throws
            // and is logged by RunTest.
            apiTest.Click += (s, e) => RunTest(() => Log("Test connection: " + (isILMTSchema()
                ? !string.IsNullOrEmpty(apiCtrl.TestILMTConnection(tbSchema.Text))
                : apiCtrl.TestUIConnection(tbSchema.Text, new RESTfulAPIExtractor().ReplaceConfigMacro))));
            apiStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new RESTfulAPIExtractor();
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                if (isILMTSchema())
                {
                    var dto = apiCtrl.FactorILMTAPITaskDTO_Bussiness();
                    // The ILMT task gets the schema, the business DTO and the result of a fresh
                    // connection test from HelperClient.
                    extractor.InvokeILMTTask(tbSchema.Text, dto, SOLDERA.API.ILMT.HelperClient.TestILMTConnection(tbSchema.Text, dto), zipOutputRule.InvokeOutputPath, new CancellationTokenSource());
                }
                else
                    extractor.InvokeStreamTask(tbSchema.Text, apiCtrl.FactorAPITaskDTO(), zipOutputRule.InvokeOutputPath, new CancellationTokenSource());
            });
            // JsonExtractor reports through Log directly.
            jsonTest.Click += (s, e) => RunTest(() => new JsonExtractor { PopupMessage = Log }.TestConnection(tbJsonInput.Text));
            jsonStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new JsonExtractor { PopupMessage = Log };
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                extractor.InvokeTask(tbJsonInput.Text, tbSchema.Text, zipOutputRule.InvokeOutputPath);
            });
            soapTest.Click += (s, e) => RunTest(() => Log("Test connection: " + ConnectSOAP()));
            // No zip rule is given, so Run skips the company check, keeps zipOutputRule unchanged
            // and logs no zip path.
            soapStart.Click += (s, e) => Run((ButtonBase)s, null, () =>
            {
                // The connection is tried again on the task thread, so the work stops when it
                // fails.
                if (!ConnectSOAP())
                {
                    Log("Test connection: False");
                    return;
                }
                // The worker handlers are called directly, one after the other, on this task
                // thread; the output root is logged when they return.
                vCenterTestConnect.vCenterESXHostInfo.bw_DoWork(this, null);
                vCenterTestConnect.vCenterESXHostInfo.bw_RunWorkerCompleted(null);
                Log(vCenterTestConnect.vCenterESXHostInfo.GetOutputRootUri());
            });
            // Closing goes ahead only on a Yes answer.
            FormClosing += (s, e) => e.Cancel = MessageBox.Show(Resource.SureCloseApplication, Text, MessageBoxButtons.YesNo) != DialogResult.Yes;
        }

        /// <summary>
        /// Written by Run on the window thread before its task starts, and read by the work lambdas
        /// on the pool thread.
        /// </summary>
        private ZipOutputRule zipOutputRule;

        private bool ConnectSOAP()
        {
            // The source is dynamic, so Url, Username and Password are found at run time; a source
            // lacking them throws, which RunTest logs.
            dynamic source = soapCtrl.FactorAPITaskDTO().Source;
            return new vCenterTestConnect.vCenterESXHostInfo().Connect(source.Url, source.Username, source.Password);
        }

        /// <summary>
        /// Labels sit at x 10, 3 pixels below their input, and inputs at x 120, 630 wide, filling
        /// the row to x 750.
        /// </summary>
        private void AddRow(int y, string label, Control input)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, y + 3), AutoSize = true });
            input.SetBounds(120, y, 630, 20);
            Controls.Add(input);
        }

        private bool FtpLoginGiven()
        {
            // The user name is checked first, so with both boxes empty only its message shows.
            var missing = string.IsNullOrEmpty(tbFtpUser.Text) ? Resource.UserNameRequired : string.IsNullOrEmpty(tbFtpPassword.Text) ? Resource.UserPasswordRequired : null;
            if (missing != null)
                MessageBox.Show(missing);
            return missing == null;
        }

        /// <summary>
        /// The name prefixes the control names: db gives dbPanel, dbTest and dbStart. Test and
        /// Start sit at the panel's bottom right.
        /// </summary>
        private Panel AddPanel(string name, Control content, out Button test, out Button start)
        {
            var panel = new Panel { Name = name + "Panel", AutoScroll = true };
            panel.SetBounds(10, 130, 740, 330);
            content.Location = new Point(0, 0);
            test = new Button { Name = name + "Test", Text = "Test", Size = new Size(90, 25) };
            start = new Button { Name = name + "Start", Text = "Start", Size = new Size(90, 25) };
            test.Location = new Point(540, 300);
            start.Location = new Point(640, 300);
            panel.Controls.AddRange(new Control[] { content, test, start });
            Controls.Add(panel);
            return panel;
        }

        /// <summary>
        /// Appends one line to the log box, from any thread.
        /// </summary>
        private void Log(string message)
        {
            // BeginInvoke queues the append on the window thread and returns at once, so
            // pool-thread work never waits on the window.
            BeginInvoke((Action)(() => GeneralResAdapter.BoxAppendMessage(logBox, message + "\r\n")));
        }

        /// <summary>
        /// Returns false instead of rethrowing, after writing the exception to the default logger
        /// and the log box.
        /// </summary>
        private bool RunTest(Action test)
        {
            try
            {
                test();
                return true;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex.Message, ex);
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs a task off the window thread with its start button disabled. A task that writes a
        /// zip (zipOutput given) first resolves it from the output and company boxes.
        /// </summary>
        private void Run(ButtonBase button, ZipOutputRule zipOutput, Action work)
        {
            if (!ValidateChildren())
                return;
            if (zipOutput != null)
            {
                // A zip needs the company name as its label.
                if (string.IsNullOrEmpty(tbCompany.Text))
                {
                    MessageBox.Show(Resource.PleaseInputCompanyName);
                    return;
                }
                zipOutput.ZipOutputLabel = tbCompany.Text;
                // TryResolveOutput works from the adapter's output format and current output; when
                // it fails, the task does not start.
                if (!ZipOutputRule.TryResolveOutput(dbResAdapter.GetOutputFormat(), zipOutput, dbResAdapter.GetOutput()))
                {
                    MessageBox.Show(Resource.SepicifiedOutputNotExists);
                    return;
                }
                // The resolved zip directory becomes the adapter's output.
                dbResAdapter.SetOutput(zipOutput.ZipOutputDirectory);
                zipOutputRule = zipOutput;
            }
            // Disabled before the task starts, so a second click cannot start the same work twice.
            button.Enabled = false;
            Task.Run(() =>
            {
                // The zip path is logged only when the work ran without an exception.
                if (RunTest(work) && zipOutput != null)
                    Log(Resource.OutputZipFileIs + zipOutput.InvokeOutputPath);
                // Re-enabled on the window thread even after a failure, since RunTest catches it.
                BeginInvoke((Action)(() => button.Enabled = true));
            });
        }
    }
}
