using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SOLDERALog;
using soldera.Extractor.DBResResolve;
using soldera.Extractor.DBType;
using soldera.Extractor.DTO;
using soldera.Extractor.GeneralResResolve;
using soldera.Extractor.HPUDXSF;
using soldera.Extractor.I18N;
using soldera.Extractor.RESTfulAPISource;
using soldera.Extractor.RESTfulAPITask;
using soldera.Extractor.Tanium;
using soldera.Extractor.Util;

namespace soldera.Extractor
{
    /// <summary>
    /// Main window: the source selector switches the panels through GeneralResAdapter; each panel's
    /// test and start buttons call the back end of its source, and progress goes to the log box.
    /// </summary>
    public class ExtractorWinForm : Form
    {
        private ComboBox sourceBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private TextBox tbSchema = new TextBox();
        private TextBox tbOutput = new TextBox();
        private TextBox tbCompany = new TextBox();
        private TextBox logBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        private ComboBox dbTypeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private Label dbTitle = new Label { AutoSize = true };
        private Panel dbCtrlHost = new Panel { AutoScroll = true };
        private IDictionary<string, BDTypeCtrl> dbCtrls = new Dictionary<string, BDTypeCtrl>();
        private XSFUserControl xsfCtrl = new XSFUserControl();
        private APISourceUserControl apiCtrl = new APISourceUserControl();
        private SOAPConnectUserControl soapCtrl = new SOAPConnectUserControl();
        private TextBox tbJsonInput = new TextBox();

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
            tbOutput.Text = extractorProjectPath;

            dbCtrls["ORACLE"] = new OracleDatabaseCtrl();
            dbCtrls["MSSQLSERVER"] = new SqlserverDatabaseCtrl();
            dbCtrls["MYSQL"] = new SqlserverDatabaseCtrl(3306);
            dbCtrls["DB2"] = new SqlserverDatabaseCtrl(50000);
            dbCtrls["POSTGRES"] = new SqlserverDatabaseCtrl(5432);
            dbCtrls["ATHENA"] = new AWSDatabaseCtrl();
            foreach (var type in new[] { "MYSQL", "DB2", "POSTGRES" })
            {
                ((SqlserverDatabaseCtrl)dbCtrls[type]).wacheckBox.Visible = false;
            }
            var dbContent = new Panel { Size = new Size(720, 290) };
            dbTitle.Location = new Point(0, 3);
            dbTypeBox.SetBounds(200, 0, 150, 20);
            dbCtrlHost.SetBounds(0, 28, 720, 262);
            dbContent.Controls.AddRange(new Control[] { dbTitle, dbTypeBox, dbCtrlHost });
            Button dbTest, dbStart, xsfTest, xsfStart, apiTest, apiStart, jsonTest, jsonStart, soapTest, soapStart;
            var dbPanel = AddPanel(dbContent, out dbTest, out dbStart);
            var xsfPanel = AddPanel(xsfCtrl, out xsfTest, out xsfStart);
            var apiPanel = AddPanel(apiCtrl, out apiTest, out apiStart);
            var jsonContent = new Panel { Size = new Size(720, 30) };
            jsonContent.Controls.Add(new Label { Text = "Input folder:", Location = new Point(0, 3) });
            tbJsonInput.SetBounds(110, 0, 500, 20);
            jsonContent.Controls.Add(tbJsonInput);
            var jsonPanel = AddPanel(jsonContent, out jsonTest, out jsonStart);
            var soapPanel = AddPanel(soapCtrl, out soapTest, out soapStart);

            dbResAdapter = new DBResAdapter(null, new DirectTypedResolver(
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
            generalResAdapter = new GeneralResAdapter(
                new GeneralResolver(visible => apiPanel.Visible = visible, () => logBox, () => apiStart),
                new GeneralResolver(visible => xsfPanel.Visible = visible, () => logBox, () => xsfStart),
                new GeneralResolver(visible => jsonPanel.Visible = visible, () => logBox, () => jsonStart),
                new DBResolver(dbResAdapter),
                new GeneralResolver(visible => soapPanel.Visible = visible, () => logBox, () => soapStart),
                null);

            dbTypeBox.SelectedIndexChanged += (s, e) =>
            {
                dbCtrlHost.Controls.Clear();
                dbCtrlHost.Controls.Add(dbCtrls[(string)dbTypeBox.SelectedItem]);
                dbResAdapter.SetConnTitle(Resource.DatabaseConnectionType + ":");
            };
            dbTypeBox.Items.AddRange(new List<string>(dbCtrls.Keys).ToArray());
            dbTypeBox.SelectedIndex = 0;
            sourceBox.Items.AddRange(Enum.GetNames(typeof(GeneralResAdapter.ResourceTypes)));
            sourceBox.SelectedItem = GeneralResAdapter.GetResourceType().ToString();
            sourceBox.SelectedIndexChanged += (s, e) => generalResAdapter.ResolveResourceType(
                (GeneralResAdapter.ResourceTypes)Enum.Parse(typeof(GeneralResAdapter.ResourceTypes), (string)sourceBox.SelectedItem));

            dbTest.Click += (s, e) => RunTest(() =>
            {
                using (var session = dbResAdapter.FactorIDatabase().GetSqlSession())
                {
                    session.Open();
                }
                Log(Resource.DBConnectionTestSuccess);
            });
            dbStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new Extractor(() => dbResAdapter);
                extractor.ExtractorEventHandle += ev => Log(ExtractorMessage.Process(ev).Status);
                extractor.ZipOutputRule = zipOutputRule;
                extractor.StartExtractor(dbResAdapter.FactorIDatabase());
            });
            xsfTest.Click += (s, e) => RunTest(() => Log("Test connection: " + xsfCtrl.TestUIConnection(tbSchema.Text, new TORLENOExtractor().ReplaceConfigMacro)));
            xsfStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new TORLENOExtractor();
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                extractor.InvokeTask(tbSchema.Text, xsfCtrl.FactorAPITaskDTO(), zipOutputRule.InvokeOutputPath, extractor);
            });
            apiTest.Click += (s, e) => RunTest(() => Log("Test connection: " + apiCtrl.TestUIConnection(tbSchema.Text, new RESTfulAPIExtractor().ReplaceConfigMacro)));
            apiStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new RESTfulAPIExtractor();
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                extractor.InvokeStreamTask(tbSchema.Text, apiCtrl.FactorAPITaskDTO(), zipOutputRule.InvokeOutputPath, new CancellationTokenSource());
            });
            jsonTest.Click += (s, e) => RunTest(() => new JsonExtractor { PopupMessage = Log }.TestConnection(tbJsonInput.Text));
            jsonStart.Click += (s, e) => Run((ButtonBase)s, new ZipOutputRule { IsEnabled = true }, () =>
            {
                var extractor = new JsonExtractor { PopupMessage = Log };
                extractor.ExtractorEventHandle += ev => Log(ev.ObjectName);
                extractor.InvokeTask(tbJsonInput.Text, tbSchema.Text, zipOutputRule.InvokeOutputPath);
            });
            soapTest.Click += (s, e) => RunTest(() => Log("Test connection: " + ConnectSOAP()));
            soapStart.Click += (s, e) => Run((ButtonBase)s, null, () =>
            {
                if (ConnectSOAP())
                {
                    vCenterTestConnect.vCenterESXHostInfo.bw_DoWork(this, null);
                    vCenterTestConnect.vCenterESXHostInfo.bw_RunWorkerCompleted(null);
                }
            });
            FormClosing += (s, e) => e.Cancel = MessageBox.Show(Resource.SureCloseApplication, Text, MessageBoxButtons.YesNo) != DialogResult.Yes;
        }

        private ZipOutputRule zipOutputRule;

        private bool ConnectSOAP()
        {
            dynamic source = soapCtrl.FactorAPITaskDTO().Source;
            return new vCenterTestConnect.vCenterESXHostInfo().Connect(source.Url, source.Username, source.Password);
        }

        private void AddRow(int y, string label, Control input)
        {
            Controls.Add(new Label { Text = label, Location = new Point(10, y + 3), AutoSize = true });
            input.SetBounds(120, y, 630, 20);
            Controls.Add(input);
        }

        private Panel AddPanel(Control content, out Button test, out Button start)
        {
            var panel = new Panel { AutoScroll = true };
            panel.SetBounds(10, 130, 740, 330);
            content.Location = new Point(0, 0);
            test = new Button { Text = "Test", Size = new Size(90, 25) };
            start = new Button { Text = "Start", Size = new Size(90, 25) };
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
            BeginInvoke((Action)(() => GeneralResAdapter.BoxAppendMessage(logBox, message + "\r\n")));
        }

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
            if (zipOutput != null)
            {
                if (string.IsNullOrEmpty(tbCompany.Text))
                {
                    MessageBox.Show(Resource.PleaseInputCompanyName);
                    return;
                }
                zipOutput.ZipOutputLabel = tbCompany.Text;
                if (!ZipOutputRule.TryResolveOutput(dbResAdapter.GetOutputFormat(), zipOutput, dbResAdapter.GetOutput()))
                {
                    MessageBox.Show(Resource.SepicifiedOutputNotExists);
                    return;
                }
                dbResAdapter.SetOutput(zipOutput.ZipOutputDirectory);
                zipOutputRule = zipOutput;
            }
            button.Enabled = false;
            Task.Run(() =>
            {
                if (RunTest(work) && zipOutput != null)
                    Log(Resource.OutputZipFileIs + zipOutput.InvokeOutputPath);
                BeginInvoke((Action)(() => button.Enabled = true));
            });
        }
    }
}
