/*
 * Collects Oracle connection settings through a user control and pushes each validated field into
 * inherited properties: host, port, user ID, password and a catalog string. The catalog is built
 * from either the SID or the service name, chosen by two radio buttons that also switch which of
 * those two text boxes is enabled. Each Validating handler first runs the shared empty-check
 * against errorProvider1, then stores the trimmed text.
 */
using System;

namespace soldera.Extractor.DBType
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class OracleDatabaseCtrl : BDTypeCtrl
    {
        public OracleDatabaseCtrl()
        {
            // Must run first, because the lines below touch controls that InitializeComponent
            // creates.
            InitializeComponent();
            // Checking this button raises CheckedChanged, which enables the service-name box and
            // disables the SID box, so the control starts in service-name mode.
            rbServiceName.Checked = true;
            numericPORT.Value = GetDefaultPort();
        }

        public override int GetDefaultPort()
        {
            return 1521;
        }

        /// <summary>
        /// Both radio handlers set both boxes from the current pair of Checked values, so either
        /// event alone leaves the enabled states consistent.
        /// </summary>
        private void rbSID_CheckedChanged(object sender, EventArgs e)
        {
            textBoxServiceName.Enabled = rbServiceName.Checked;
            textBoxSID.Enabled = rbSID.Checked;
        }

        private void rbServiceName_CheckedChanged(object sender, EventArgs e)
        {
            textBoxServiceName.Enabled = rbServiceName.Checked;
            textBoxSID.Enabled = rbSID.Checked;
        }

        private void textBoxHost_Validating(object sender, CancelEventArgs e)
        {
            TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a host name ...");

            HostName = textBoxHost.Text.Trim();
        }

        private void textBoxSID_Validating(object sender, CancelEventArgs e)
        {
            // Only the selected mode writes Catalog, so the string comes from one box, for example
            // "SID=ORCL" or "SERVICE_NAME=orclpdb".
            if (rbSID.Checked == true)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a SID Name ...");
                // Stored even when the empty-check cancels, so Catalog can hold just "SID=".
                Catalog = "SID=" + textBoxSID.Text.Trim();
            }
        }

        private void textBoxServiceName_Validating(object sender, CancelEventArgs e)
        {

            if (rbServiceName.Checked == true)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a SERVICE Name ...");
                Catalog = "SERVICE_NAME=" + textBoxServiceName.Text.Trim();
            }
        }

        private void txtSQLUID_Validating(object sender, CancelEventArgs e)
        {
            TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a user ID ...");

            UserID = txtSQLUID.Text.Trim();
        }

        private void txtSQLPassword_Validating(object sender, CancelEventArgs e)
        {
            TextBoxValidatingNull(sender, e, errorProvider1, "You must enter a password ...");
            Password = txtSQLPassword.Text.Trim();
        }

        private void numericPORT_Validating(object sender, CancelEventArgs e)
        {
            NumericUpDown numUpDown = (NumericUpDown)sender;
            if (string.IsNullOrEmpty(numUpDown.Text))
            {
                errorProvider1.SetError(numUpDown, "You must enter a port number...");
                e.Cancel = true;
            }
            else if (numUpDown.Value < 0)
            {
                errorProvider1.SetError(numUpDown, "Invalid number.");
                e.Cancel = true;
            }
            else
            {
                errorProvider1.SetError(numUpDown, null);
                // The decimal is turned into text and parsed back, for example 1521m becomes
                // "1521" and then 1521.
                Port = Convert.ToInt32(numericPORT.Value.ToString());
            }
        }
    }
}
