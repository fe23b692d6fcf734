/*
 * Lays out six label-and-input rows and copies each input into the base control's connection
 * properties on every change, trimming text, so the resolver reads current values without touching
 * the controls. Checking the Windows authentication box sets IntegratedSecurity and disables the
 * user ID, password and port inputs. The host must be non-empty when validated.
 */
using System;
using System.Windows.Forms;

namespace soldera.Extractor.DBType
{
    /// <summary>
    /// Host, catalog, port and credentials of a server database. The Windows authentication box
    /// (SQL Server only; hidden for the other types) turns the user ID and password off.
    /// </summary>
    public class SqlserverDatabaseCtrl : BDTypeCtrl
    {
        /// <summary>
        /// The base constructor calls GetDefaultPort before this field is assigned and so gets 0;
        /// the constructor sets the port again at its end.
        /// </summary>
        private readonly int defaultPort;
        private TextBox textBoxHost = new TextBox { Name = "textBoxHost" };
        private TextBox textBoxCatalog = new TextBox { Name = "textBoxCatalog" };
        private TextBox txtSQLUID = new TextBox { Name = "txtSQLUID" };
        private TextBox txtSQLPassword = new TextBox { Name = "txtSQLPassword", PasswordChar = '*' };
        private NumericUpDown numericPORT = new NumericUpDown { Name = "numericPORT", Maximum = 65535 };
        /// <summary>
        /// Public so the form can hide it for every type other than SQL Server.
        /// </summary>
        public CheckBox wacheckBox = new CheckBox { Text = "Windows Authentication", AutoSize = true };

        public SqlserverDatabaseCtrl() : this(1433)
        {
        }

        public SqlserverDatabaseCtrl(int defaultPort)
        {
            this.defaultPort = defaultPort;
            var rows = new Control[][]
            {
                new Control[] { new Label { Text = "Host Name:" }, textBoxHost },
                new Control[] { new Label { Text = "Catalog:" }, textBoxCatalog },
                new Control[] { new Label { Text = "Port:" }, numericPORT },
                new Control[] { new Label(), wacheckBox },
                new Control[] { new Label { Text = "User ID:" }, txtSQLUID },
                new Control[] { new Label { Text = "Password:" }, txtSQLPassword }
            };
            for (int i = 0; i < rows.Length; i++)
            {
                // Rows are 25 pixels apart and labels sit 3 pixels below their inputs; the third
                // row puts its label at y 56 and its input at y 53.
                rows[i][0].SetBounds(3, 6 + 25 * i, 90, 20);
                rows[i][1].SetBounds(98, 3 + 25 * i, 216, 20);
                this.Controls.AddRange(rows[i]);
            }
            // Six rows give a height of 156.
            this.Size = new System.Drawing.Size(329, 25 * rows.Length + 6);

            textBoxHost.TextChanged += (s, e) => HostName = textBoxHost.Text.Trim();
            textBoxCatalog.TextChanged += (s, e) => Catalog = textBoxCatalog.Text.Trim();
            txtSQLUID.TextChanged += (s, e) => UserID = txtSQLUID.Text.Trim();
            txtSQLPassword.TextChanged += (s, e) => Password = txtSQLPassword.Text.Trim();
            numericPORT.ValueChanged += (s, e) => Port = (int)numericPORT.Value;
            wacheckBox.CheckedChanged += (s, e) =>
            {
                IntegratedSecurity = wacheckBox.Checked;
                txtSQLUID.Enabled = txtSQLPassword.Enabled = numericPORT.Enabled = !wacheckBox.Checked;
            };
            textBoxHost.Validating += (s, e) => TextBoxValidatingNull(s, e, errorProvider1, "You must enter a host name ...");
            // NumericUpDown starts at 0, so a nonzero default raises ValueChanged; Port is also
            // set directly so it holds the default whether or not the event fires.
            numericPORT.Value = Port = GetDefaultPort();
        }

        public override int GetDefaultPort()
        {
            return defaultPort;
        }
    }
}
