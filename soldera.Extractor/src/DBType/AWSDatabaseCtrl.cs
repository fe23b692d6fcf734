/*
 * Collects AWS connection settings in a WinForms user control: a choice between access-key and
 * directory sign-in, an Athena connection with a region and optional KMS encryption, and a grid of
 * EC2 region check boxes. The TextChanged and CheckedChanged handlers copy control text into
 * public string properties and store an empty string while the owning mode or check box is off, so
 * the properties hold only the settings of the active choices. Region selections are folded into
 * one comma-separated Region string of "Athena:" and "AmazonEC2:" entries. The constructor must
 * run InitializeComponent before reading panel positions, then flips each selection and check box
 * so every handler runs once and the properties start in step with the controls. Validating
 * handlers do nothing while the control is disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace soldera.Extractor.DBType
{
    public partial class AWSDatabaseCtrl : BDTypeCtrl
    {
        /// <summary>
        /// Maps each authentication radio button to the panel of fields it shows;
        /// rbAuthenticate_CheckedChanged makes only the checked button's panel visible.
        /// </summary>
        Dictionary<RadioButton, Control> authenticates;
        /// <summary>
        /// Keyed by display name and valued by region code, e.g. "EU (London) - eu west 2" maps to
        /// "eu-west-2"; the combo box and the EC2 check boxes show the keys.
        /// </summary>
        Dictionary<string, string> awsRegions;
        /// <summary>
        /// Keyed by region code rather than display name, so SetRegionsAnyChecks can find boxes
        /// from a list of codes.
        /// </summary>
        Dictionary<string, CheckBox> plAWSRegionItems;
        /// <summary>
        /// Designer positions of the two lower panels; they are the layout used with directory
        /// sign-in, and access-key sign-in moves both up by deltaHeightArea1.
        /// </summary>
        Point plAWSAthenaConnectionLoc, plEC2ConnectionLoc;
        /// <summary>
        /// Extra height of the directory panel over the access-key panel: 139 - 67 = 72 with the
        /// designer sizes.
        /// </summary>
        int deltaHeightArea1;

        public string Database { get; set; }
        /// <summary>
        /// Built by UpdateRegionValue, e.g. "Athena:us-east-2,AmazonEC2:eu-west-1"; entries for
        /// unchecked parts are left out, so it can be empty.
        /// </summary>
        public string Region { get; set; }
        public string OutputS3BucketName { get; set; }

        /// <summary>
        /// Holds "AccessKey" or "AD", set by rbAuthenticate_CheckedChanged; the access-key
        /// properties are empty while "AD" is chosen and the AD_ properties are empty while
        /// "AccessKey" is chosen.
        /// </summary>
        public string ApiInAuthType { get; set; }
        public string AccessKeyID { get; set; }
        public string SecretAccessKey { get; set; }
        public string AD_Url { get; set; }
        public string AD_Username { get; set; }
        public string AD_Password { get; set; }
        public string AD_RoleARN { get; set; }
        public string AD_PrincipalARN { get; set; }
        public string AD_HttpProxy { get; set; }

        public string EC2Connection { get; set; }

        public string TellaRo_UseTellaRoPassword { get; set; }
        public string TellaRo_UseCustomLDAPServer { get; set; }

        public string SSO_SettingsOn { get; set; }
        public string SSO_UserName { get; set; }
        public string SSO_Password { get; set; }
        public string SSO_Target { get; set; }

        /// <summary>
        /// Both stay empty while the Encryption box is unchecked.
        /// </summary>
        public string KMS_KeyID { get; set; }
        public string KMS_EncryptionOption { get; set; }

        public string TellaRo_SettingsOn { get; set; }
        public string TellaRo_Safe { get; set; }
        public string TellaRo_AppID { get; set; }
        public string TellaRo_Folder { get; set; }
        public string TellaRo_CredFilePath { get; set; }

        public AWSDatabaseCtrl()
        {
            // Display names are the keys so combo box text can be turned back into a code;
            // ToDictionary throws on a duplicate display name.
            awsRegions = new[] { new { Key = "us-east-2", Value = "US East (Ohio) - us east 2" },
                            new { Key = "us-east-1", Value = "US East (N. Virginia) - us east 1" },
                            new { Key = "us-west-1", Value = "US West (N. California) - us west 1" },
                            new { Key = "us-west-2", Value = "US West (Oregon) - us west 2" },
                            new { Key = "ap-south-1", Value = "Asia Pacific (Mumbai) - ap south 1" },
                            new { Key = "ap-northeast-1", Value = "Asia Pacific (Tokyo) - ap northeast 1" },
                            new { Key = "ap-northeast-2", Value = "Asia Pacific (Seoul) - ap northeast 2" },
                            new { Key = "ap-southeast-1", Value = "Asia Pacific (Singapore) - ap southeast 1" },
                            new { Key = "ap-southeast-2", Value = "Asia Pacific (Sydney) - ap southeast 2" },
                            new { Key = "ca-central-1", Value = "Canada (Central) - ca central 1" },
                            new { Key = "eu-central-1", Value = "EU (Frankfurt) - eu central 1" },
                            new { Key = "eu-west-1", Value = "EU (Ireland) - eu west 1" },
                            new { Key = "eu-west-2", Value = "EU (London) - eu west 2" },
                            new { Key = "sa-east-1", Value = "South America (Sao Paulo) - sa east 1" }
            }.ToDictionary(i => i.Value, i => i.Key);

            plAWSRegionItems = new Dictionary<string, CheckBox>();
            // InitializeComponent creates the panels, so the positions and sizes read below must
            // come after it.
            InitializeComponent();

            plAWSAthenaConnectionLoc = plAWSAthenaConnection.Location;
            plEC2ConnectionLoc = plEC2Connection.Location;
            deltaHeightArea1 = plActiveDirectory.Height - plAccessKey.Height;

            // With the EC2 panel hidden as the designer leaves it, this gives 387 + 20 = 407.
            this.Height = plEC2Connection.Location.Y + 20 + (plEC2Connection.Visible ? plEC2Connection.Height : 0);

            authenticates = new Dictionary<RadioButton, Control>
            {
                { rbAccessKey, plAccessKey },
                { rbActiveDirectory, plActiveDirectory },
            };
            // Both panels move to the left edge so they share one spot; the directory panel starts
            // at x 387, and only the checked button's panel is shown.
            foreach (var i in authenticates.Keys)
            {
                authenticates[i].Visible = false;
                authenticates[i].Location = new Point(0, authenticates[i].Location.Y);
            }
            // Checking the first button fires rbAuthenticate_CheckedChanged, which sets panel
            // visibility, panel positions and the credential properties.
            authenticates.Keys.First().Checked = true;
            // The window signs in with its own password: no SSO server and no vault.
            SSO_SettingsOn = TellaRo_SettingsOn = "false";

            // The list shows display names; UpdateRegionValue maps the chosen text back to a code.
            selAWSRegions.Items.AddRange(awsRegions.Keys.ToArray());
            // Moving to index 1 and back to 0 ensures the text changes, so
            // selAWSRegions_TextChanged runs and the list ends on the first region; this needs at
            // least two items.
            selAWSRegions.SelectedIndex = 1;
            selAWSRegions.SelectedIndex = 0;

            // The same step for the encryption option, which ends on "CSE_KMS"; the option
            // property stays empty because encryption is still off here.
            selKMS_EncryptionOption.SelectedIndex = 1;
            selKMS_EncryptionOption.SelectedIndex = 0;

            // w is the row and i2 the column of the next region box.
            int w = 0;
            var i2 = 0;
            foreach (var i in awsRegions.Keys)
            {
                // Two boxes per row: after columns 0 and 1 the column resets and the row advances.
                if (1 < i2) { i2 = 0; w++; }

                var cb = new CheckBox();
                cb.Text = i;
                // Each box shows the display name but is filed under its region code.
                plAWSRegionItems.Add(awsRegions[i], cb);
                // tool tip
                new ToolTip().SetToolTip(cb, cb.Text);

                cb.Size = new Size(180, 17);
                // Columns sit at x 18 and 208 and rows are 21 apart; the third region lands at
                // (18, 21) and the fourteenth at (208, 126).
                cb.Location = new Point(190 * i2 + 18, 21 * w);
                plAWSRegions.Controls.Add(cb);
                cb.CheckedChanged += new EventHandler(this.cbAwsRegionsEC2Item_CheckedChanged);
                i2++;
            }

            // Checking then unchecking fires the handler twice, leaving plAWSEncryption disabled
            // and both KMS properties empty.
            cbAthenaEncryption.Checked = true;
            cbAthenaEncryption.Checked = false;

            // The same flip disables every Athena field except the box itself and empties Database
            // and OutputS3BucketName.
            cbAWSAthenaConnection.Checked = true;
            cbAWSAthenaConnection.Checked = false;

            // Checking then clearing the EC2 box checks and then clears every region box, leaving
            // none selected.
            cbAwsEC2Connection.Checked = true;
            cbAwsEC2Connection.Checked = false;

            // Unchecking and rechecking makes rbAuthenticate_CheckedChanged run while Access Key
            // is selected. That hides the directory panel, shifts the lower panels up and sets
            // ApiInAuthType to "AccessKey".
            rbAccessKey.Checked = false;
            rbAccessKey.Checked = true;

            // Sizes the scroll panel, which has AutoScroll on, to the height computed above so it
            // fills the control.
            this.plScrollBorder.Size = this.Size;
        }
        /// <summary>
        /// Rebuilds Region from the controls. The Athena entry appears only while its box is
        /// checked and falls back to the raw combo text when that is not a known display name; EC2
        /// entries appear only while the EC2 panel is visible and its box is checked. Example:
        /// Athena on with "US East (Ohio) - us east 2" and EC2 off gives "Athena:us-east-2"; with
        /// both off Region is "".
        /// </summary>
        void UpdateRegionValue()
        {
            Region = string.Join(",",
                Enumerable.Concat(new string[] { },
                    new string[] { cbAWSAthenaConnection.Checked ? "Athena:" + (awsRegions.ContainsKey(selAWSRegions.Text) ? awsRegions[selAWSRegions.Text] : selAWSRegions.Text) : "" }
                    )
                .Concat(plEC2Connection.Visible && cbAwsEC2Connection.Checked ? plAWSRegions.Controls.Cast<CheckBox>().Where(i => i.Checked && awsRegions.ContainsKey(i.Text)).Select(i => "AmazonEC2:" + awsRegions[i.Text]) : new string[0]).Where(i => !string.IsNullOrEmpty(i)));
        }

        /// <summary>
        /// Unlike UpdateRegionValue, this always includes the Athena entry and every checked EC2
        /// box, whatever the state of their connection boxes and panel.
        /// </summary>
        string EncodeRegionList()
        {
            return string.Join(",",
                Enumerable.Concat(
                Enumerable.Concat(new string[] { },
                    new string[] { "Athena:" + (awsRegions.ContainsKey(selAWSRegions.Text) ? awsRegions[selAWSRegions.Text] : selAWSRegions.Text) })
                    ,
                plAWSRegions.Controls.Cast<CheckBox>().Where(i => i.Checked && awsRegions.ContainsKey(i.Text)).Select(i => "AmazonEC2:" + awsRegions[i.Text])).Where(i => !string.IsNullOrEmpty(i)));
        }

        /// <summary>
        /// Splits on commas, drops empty entries, keeps those starting with header and strips it;
        /// with an empty header every entry is kept unchanged.
        /// </summary>
        List<string> DecodeRegionList(string value, string header)
        {
            return value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(i => i.StartsWith(header)).Select(i => i.Substring(header.Length)).ToList();
        }

        /// <summary>
        /// Returns the codes of the checked EC2 boxes in panel order, e.g.
        /// "Athena:us-east-2,AmazonEC2:us-east-2,AmazonEC2:ap-northeast-1" becomes
        /// "us-east-2,ap-northeast-1"; any exception yields "".
        /// </summary>
        public string GetRegionsEC2Checks()
        {
            try
            {
                return string.Join(",", DecodeRegionList(EncodeRegionList(), "AmazonEC2:"));
            }
            catch { return ""; }
        }

        /// <summary>
        /// Matches plain region codes: "us-east-1,eu-west-1" checks those two boxes and clears the
        /// rest. Unknown codes are skipped, and a null argument throws inside the try, so no box
        /// changes.
        /// </summary>
        public void SetRegionsAnyChecks(string encodeRegionList)
        {
            try
            {
                var checkedCheckBoxes = DecodeRegionList(encodeRegionList, "").Where(i => plAWSRegionItems.ContainsKey(i)).Select(i => plAWSRegionItems[i]);

                foreach (var cb in plAWSRegionItems.Values)
                {
                    // Each change fires cbAwsRegionsEC2Item_CheckedChanged, which sets the EC2 box
                    // to whether any region stays checked and refreshes Region.
                    cb.Checked = checkedCheckBoxes.Contains(cb);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs for each button whose state changes. With neither checked, as after rbAccessKey is
        /// cleared in the constructor, positions and ApiInAuthType stay as they were, both panels
        /// are hidden and every credential property becomes empty.
        /// </summary>
        private void rbAuthenticate_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAccessKey.Checked)
            {
                ApiInAuthType = "AccessKey";
                // Access-key mode shows the shorter panel, so the lower panels move up by
                // deltaHeightArea1, e.g. Athena from y 176 to 104.
                plAWSAthenaConnection.Location = new Point(plAWSAthenaConnectionLoc.X, plAWSAthenaConnectionLoc.Y - deltaHeightArea1);
                plEC2Connection.Location = new Point(plEC2ConnectionLoc.X, plEC2ConnectionLoc.Y - deltaHeightArea1);
            }
            if (rbActiveDirectory.Checked)
            {
                ApiInAuthType = "AD";
                plAWSAthenaConnection.Location = plAWSAthenaConnectionLoc;
                plEC2Connection.Location = plEC2ConnectionLoc;
            }

            foreach (var i in authenticates.Keys)
            {
                authenticates[i].Visible = i.Checked;
            }

            // Every credential property is recomputed here, so switching modes empties the other
            // mode's properties and refills the chosen mode's properties from its text boxes.
            AccessKeyID = rbAccessKey.Checked ? textAccessKeyId.Text : "";
            SecretAccessKey = rbAccessKey.Checked ? textSecretAccessKey.Text : "";
            AD_Url = rbActiveDirectory.Checked ? textADURL.Text : "";
            AD_Username = rbActiveDirectory.Checked ? textADUserName.Text : "";
            AD_Password = rbActiveDirectory.Checked ? textADPassword.Text : "";
            AD_RoleARN = rbActiveDirectory.Checked ? textADRoleARN.Text : "";
            AD_PrincipalARN = rbActiveDirectory.Checked ? textADPrincipalARN.Text : "";
        }

        /// <summary>
        /// Applies the EC2 box to every region box. Its own lock makes each region box's handler
        /// return at once instead of resetting this box from a half-updated set. While the region
        /// handler holds its lock, this handler is being driven by it and does nothing.
        /// </summary>
        private void cbAwsEC2Connection_CheckedChanged(object sender, EventArgs e)
        {
            if (cbAwsRegionsEC2Item_CheckedChanged_lock) return;
            cbAwsEC2Connection_CheckedChanged_lock = true;
            foreach (var i in plAWSRegions.Controls.Cast<CheckBox>())
            {
                i.Checked = cbAwsEC2Connection.Checked;
            }
            cbAwsEC2Connection_CheckedChanged_lock = false;
            UpdateRegionValue();
        }
        /// <summary>
        /// Sets the EC2 box to whether any region is checked. The lock stops the EC2 handler from
        /// then forcing every box to match: without it, checking one region while none were checked
        /// would check the EC2 box and, through it, every region.
        /// </summary>
        private void cbAwsRegionsEC2Item_CheckedChanged(object sender, EventArgs e)
        {
            if (cbAwsEC2Connection_CheckedChanged_lock) return;
            cbAwsRegionsEC2Item_CheckedChanged_lock = true;
            cbAwsEC2Connection.Checked = plAWSRegions.Controls.Cast<CheckBox>().Where(i => i.Checked).Any();
            cbAwsRegionsEC2Item_CheckedChanged_lock = false;
            UpdateRegionValue();
        }

        #region Text Changed & Validating
        /// <summary>
        /// Each flag is set while its handler changes boxes whose handler is the other one, and
        /// each handler returns early while the other's flag is set.
        /// </summary>
        bool cbAwsEC2Connection_CheckedChanged_lock = false;
        bool cbAwsRegionsEC2Item_CheckedChanged_lock = false;

        /// <summary>
        /// The access key id is required only while access-key sign-in is chosen.
        /// </summary>
        private void txtAccessKeyId_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbAccessKey.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter Access Key Id ...");
            }
        }

        private void txtSecretAccessKey_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbAccessKey.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter Secret Access Key ...");
            }
        }

        /// <summary>
        /// Each directory field is required only while directory sign-in is chosen.
        /// </summary>
        private void textADURL_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbActiveDirectory.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AD URL ...");
            }
        }

        private void textADUserName_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbActiveDirectory.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AD User Name ...");
            }
        }

        private void textADPassword_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbActiveDirectory.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AD Password ...");
            }
        }

        private void textADRoleARN_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbActiveDirectory.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AD Role ARN ...");
            }
        }

        private void textADPrincipalARN_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (rbActiveDirectory.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AD Principal ARN ...");
            }
        }

        /// <summary>
        /// The Athena fields are required only while the Athena box is checked.
        /// </summary>
        private void textAthenaDatabase_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (cbAWSAthenaConnection.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter Athena Database ...");
            }
        }

        private void textQueryResultLocation_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (cbAWSAthenaConnection.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter Query Result Location ...");
            }
        }

        /// <summary>
        /// Each text handler stores the text only while its mode is active and an empty string
        /// otherwise; switching modes recomputes the same properties in the mode handlers.
        /// </summary>
        private void txtAccessKeyId_TextChanged(object sender, EventArgs e)
        {
            AccessKeyID = rbAccessKey.Checked ? textAccessKeyId.Text : "";
        }

        private void txtSecretAccessKey_TextChanged(object sender, EventArgs e)
        {
            SecretAccessKey = rbAccessKey.Checked ? textSecretAccessKey.Text : "";
        }

        private void textADURL_TextChanged(object sender, EventArgs e)
        {
            AD_Url = rbActiveDirectory.Checked ? textADURL.Text : "";
        }

        private void textADUserName_TextChanged(object sender, EventArgs e)
        {
            AD_Username = rbActiveDirectory.Checked ? textADUserName.Text : "";
        }

        private void textADPassword_TextChanged(object sender, EventArgs e)
        {
            AD_Password = rbActiveDirectory.Checked ? textADPassword.Text : "";
        }

        private void textADRoleARN_TextChanged(object sender, EventArgs e)
        {
            AD_RoleARN = rbActiveDirectory.Checked ? textADRoleARN.Text : "";
        }

        private void textADPrincipalARN_TextChanged(object sender, EventArgs e)
        {
            AD_PrincipalARN = rbActiveDirectory.Checked ? textADPrincipalARN.Text : "";
        }

        private void textAthenaDatabase_TextChanged(object sender, EventArgs e)
        {
            Database = cbAWSAthenaConnection.Checked ? textAthenaDatabase.Text : "";
        }

        private void textQueryResultLocation_TextChanged(object sender, EventArgs e)
        {
            OutputS3BucketName = cbAWSAthenaConnection.Checked ? textQueryResultLocation.Text : "";
        }

        /// <summary>
        /// Typing in the region combo or picking from it rebuilds Region.
        /// </summary>
        private void selAWSRegions_TextChanged(object sender, EventArgs e)
        {
            UpdateRegionValue();
        }

        private void cbAWSAthenaConnection_CheckedChanged(object sender, EventArgs e)
        {
            // The box sits in the panel it switches, so it stays enabled; the encryption fields
            // also follow their own box.
            foreach (Control c in plAWSAthenaConnection.Controls)
            {
                // With Athena on and Encryption off, every child except plAWSEncryption is
                // enabled; with Athena off, only the Athena box is enabled, and the Encryption box
                // is disabled too.
                c.Enabled = c == cbAWSAthenaConnection || cbAWSAthenaConnection.Checked && (c != plAWSEncryption || cbAthenaEncryption.Checked);
            }
            Database = cbAWSAthenaConnection.Checked ? textAthenaDatabase.Text : "";
            OutputS3BucketName = cbAWSAthenaConnection.Checked ? textQueryResultLocation.Text : "";

            UpdateRegionValue();
        }

        /// <summary>
        /// Requires at least one connection method. With both boxes clear it marks both and
        /// cancels, which keeps focus in the control being validated; otherwise it clears both
        /// marks.
        /// </summary>
        private void ConnectionMethodValidating(object sender, CancelEventArgs e)
        {
            if (!cbAWSAthenaConnection.Checked && !cbAwsEC2Connection.Checked)
            {
                errorProvider1.SetError(cbAWSAthenaConnection, "One Of Connection Method Required.");
                errorProvider1.SetError(cbAwsEC2Connection, "One Of Connection Method Required.");
                e.Cancel = true;
                return;
            }
            else
            {
                errorProvider1.SetError(cbAWSAthenaConnection, null);
                errorProvider1.SetError(cbAwsEC2Connection, null);
            }
        }
        /// <summary>
        /// Both boxes share one check, so leaving either one re-evaluates the pair.
        /// </summary>
        private void cbAWSAthenaConnection_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            ConnectionMethodValidating(sender, e);
        }

        private void cbAwsRegionsEC2_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            ConnectionMethodValidating(sender, e);
        }

        /// <summary>
        /// Uses the same pattern for the authentication buttons: both are marked while neither is
        /// checked.
        /// </summary>
        private void ApiInAuthTypeValidating(object sender, CancelEventArgs e)
        {
            if (!rbAccessKey.Checked && !rbActiveDirectory.Checked)
            {
                errorProvider1.SetError(rbAccessKey, "One Of Authentication Type Required.");
                errorProvider1.SetError(rbActiveDirectory, "One Of Authentication Type Required.");
                e.Cancel = true;
                return;
            }
            else
            {
                errorProvider1.SetError(rbAccessKey, null);
                errorProvider1.SetError(rbActiveDirectory, null);
            }
        }
        private void rbAccessKey_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            ApiInAuthTypeValidating(sender, e);
        }

        private void rbActiveDirectory_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            ApiInAuthTypeValidating(sender, e);
        }

        /// <summary>
        /// Enables the KMS fields and refreshes both KMS properties, which are empty while
        /// encryption is off.
        /// </summary>
        private void cbAWSEncryption_CheckedChanged(object sender, EventArgs e)
        {
            plAWSEncryption.Enabled = cbAthenaEncryption.Checked;
            KMS_KeyID = cbAthenaEncryption.Checked ? tbKMS_KeyID.Text : "";
            KMS_EncryptionOption = cbAthenaEncryption.Checked ? selKMS_EncryptionOption.Text : "";
        }

        /// <summary>
        /// The key id is required only while encryption is checked.
        /// </summary>
        private void tbKMS_KeyID_Validating(object sender, CancelEventArgs e)
        {
            if (!this.Enabled) return;
            if (cbAthenaEncryption.Checked)
            {
                TextBoxValidatingNull(sender, e, errorProvider1, "You must enter AWS KMS Key ...");
            }
        }

        private void tbKMS_KeyID_TextChanged(object sender, EventArgs e)
        {
            KMS_KeyID = cbAthenaEncryption.Checked ? tbKMS_KeyID.Text : "";
        }

        /// <summary>
        /// Stores the chosen option only while encryption is on.
        /// </summary>
        private void selKMS_EncryptionOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            KMS_EncryptionOption = cbAthenaEncryption.Checked ? selKMS_EncryptionOption.Text : "";
        }
        #endregion
    }
}
