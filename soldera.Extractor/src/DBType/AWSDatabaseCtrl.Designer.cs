using System.ComponentModel;
using System.Windows.Forms;

namespace soldera.Extractor.DBType
{
    partial class AWSDatabaseCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textSecretAccessKey = new System.Windows.Forms.TextBox();
            this.textAccessKeyId = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.plAccessKey = new System.Windows.Forms.Panel();
            this.rbAccessKey = new System.Windows.Forms.RadioButton();
            this.rbActiveDirectory = new System.Windows.Forms.RadioButton();
            this.plActiveDirectory = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.textADPrincipalARN = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textADRoleARN = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textADPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textADUserName = new System.Windows.Forms.TextBox();
            this.textADURL = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbAWSAthenaConnection = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.plAWSAthenaConnection = new System.Windows.Forms.Panel();
            this.plAWSEncryption = new System.Windows.Forms.Panel();
            this.selKMS_EncryptionOption = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.tbKMS_KeyID = new System.Windows.Forms.TextBox();
            this.cbAthenaEncryption = new System.Windows.Forms.CheckBox();
            this.selAWSRegions = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.textAthenaDatabase = new System.Windows.Forms.TextBox();
            this.textQueryResultLocation = new System.Windows.Forms.TextBox();
            this.plScrollBorder = new System.Windows.Forms.Panel();
            this.plEC2Connection = new System.Windows.Forms.Panel();
            this.cbAwsEC2Connection = new System.Windows.Forms.CheckBox();
            this.plAWSRegions = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.plAccessKey.SuspendLayout();
            this.plActiveDirectory.SuspendLayout();
            this.plAWSAthenaConnection.SuspendLayout();
            this.plAWSEncryption.SuspendLayout();
            this.plScrollBorder.SuspendLayout();
            this.plEC2Connection.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // textSecretAccessKey
            // 
            this.textSecretAccessKey.Location = new System.Drawing.Point(109, 29);
            this.textSecretAccessKey.Name = "textSecretAccessKey";
            this.textSecretAccessKey.PasswordChar = '*';
            this.textSecretAccessKey.Size = new System.Drawing.Size(225, 20);
            this.textSecretAccessKey.TabIndex = 4;
            this.textSecretAccessKey.TextChanged += new System.EventHandler(this.txtSecretAccessKey_TextChanged);
            this.textSecretAccessKey.Validating += new System.ComponentModel.CancelEventHandler(this.txtSecretAccessKey_Validating);
            // 
            // textAccessKeyId
            // 
            this.textAccessKeyId.Location = new System.Drawing.Point(109, 3);
            this.textAccessKeyId.Name = "textAccessKeyId";
            this.textAccessKeyId.Size = new System.Drawing.Size(225, 20);
            this.textAccessKeyId.TabIndex = 3;
            this.textAccessKeyId.TextChanged += new System.EventHandler(this.txtAccessKeyId_TextChanged);
            this.textAccessKeyId.Validating += new System.ComponentModel.CancelEventHandler(this.txtAccessKeyId_Validating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 13);
            this.label2.TabIndex = 32;
            this.label2.Text = "Secret Access Key:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "Access Key Id:";
            // 
            // plAccessKey
            // 
            this.plAccessKey.Controls.Add(this.label1);
            this.plAccessKey.Controls.Add(this.textSecretAccessKey);
            this.plAccessKey.Controls.Add(this.textAccessKeyId);
            this.plAccessKey.Controls.Add(this.label2);
            this.plAccessKey.Location = new System.Drawing.Point(0, 31);
            this.plAccessKey.Name = "plAccessKey";
            this.plAccessKey.Size = new System.Drawing.Size(381, 67);
            this.plAccessKey.TabIndex = 37;
            // 
            // rbAccessKey
            // 
            this.rbAccessKey.AutoSize = true;
            this.rbAccessKey.Location = new System.Drawing.Point(6, 3);
            this.rbAccessKey.Name = "rbAccessKey";
            this.rbAccessKey.Size = new System.Drawing.Size(81, 17);
            this.rbAccessKey.TabIndex = 38;
            this.rbAccessKey.TabStop = true;
            this.rbAccessKey.Text = "Access Key";
            this.rbAccessKey.UseVisualStyleBackColor = true;
            this.rbAccessKey.CheckedChanged += new System.EventHandler(this.rbAuthenticate_CheckedChanged);
            this.rbAccessKey.Validating += new System.ComponentModel.CancelEventHandler(this.rbAccessKey_Validating);
            // 
            // rbActiveDirectory
            // 
            this.rbActiveDirectory.AutoSize = true;
            this.rbActiveDirectory.Location = new System.Drawing.Point(93, 3);
            this.rbActiveDirectory.Name = "rbActiveDirectory";
            this.rbActiveDirectory.Size = new System.Drawing.Size(100, 17);
            this.rbActiveDirectory.TabIndex = 39;
            this.rbActiveDirectory.TabStop = true;
            this.rbActiveDirectory.Text = "Active Directory";
            this.rbActiveDirectory.UseVisualStyleBackColor = true;
            this.rbActiveDirectory.CheckedChanged += new System.EventHandler(this.rbAuthenticate_CheckedChanged);
            this.rbActiveDirectory.Validating += new System.ComponentModel.CancelEventHandler(this.rbActiveDirectory_Validating);
            // 
            // plActiveDirectory
            // 
            this.plActiveDirectory.Controls.Add(this.label7);
            this.plActiveDirectory.Controls.Add(this.textADPrincipalARN);
            this.plActiveDirectory.Controls.Add(this.label6);
            this.plActiveDirectory.Controls.Add(this.textADRoleARN);
            this.plActiveDirectory.Controls.Add(this.label5);
            this.plActiveDirectory.Controls.Add(this.textADPassword);
            this.plActiveDirectory.Controls.Add(this.label3);
            this.plActiveDirectory.Controls.Add(this.textADUserName);
            this.plActiveDirectory.Controls.Add(this.textADURL);
            this.plActiveDirectory.Controls.Add(this.label4);
            this.plActiveDirectory.Location = new System.Drawing.Point(387, 31);
            this.plActiveDirectory.Name = "plActiveDirectory";
            this.plActiveDirectory.Size = new System.Drawing.Size(381, 139);
            this.plActiveDirectory.TabIndex = 38;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(27, 110);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(76, 13);
            this.label7.TabIndex = 38;
            this.label7.Text = "Principal ARN:";
            // 
            // textADPrincipalARN
            // 
            this.textADPrincipalARN.Location = new System.Drawing.Point(109, 107);
            this.textADPrincipalARN.Name = "textADPrincipalARN";
            this.textADPrincipalARN.Size = new System.Drawing.Size(225, 20);
            this.textADPrincipalARN.TabIndex = 37;
            this.textADPrincipalARN.TextChanged += new System.EventHandler(this.textADPrincipalARN_TextChanged);
            this.textADPrincipalARN.Validating += new System.ComponentModel.CancelEventHandler(this.textADPrincipalARN_Validating);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(45, 84);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(58, 13);
            this.label6.TabIndex = 36;
            this.label6.Text = "Role ARN:";
            // 
            // textADRoleARN
            // 
            this.textADRoleARN.Location = new System.Drawing.Point(109, 81);
            this.textADRoleARN.Name = "textADRoleARN";
            this.textADRoleARN.Size = new System.Drawing.Size(225, 20);
            this.textADRoleARN.TabIndex = 35;
            this.textADRoleARN.TextChanged += new System.EventHandler(this.textADRoleARN_TextChanged);
            this.textADRoleARN.Validating += new System.ComponentModel.CancelEventHandler(this.textADRoleARN_Validating);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(47, 58);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 34;
            this.label5.Text = "Password:";
            // 
            // textADPassword
            // 
            this.textADPassword.Location = new System.Drawing.Point(109, 55);
            this.textADPassword.Name = "textADPassword";
            this.textADPassword.PasswordChar = '*';
            this.textADPassword.Size = new System.Drawing.Size(225, 20);
            this.textADPassword.TabIndex = 33;
            this.textADPassword.TextChanged += new System.EventHandler(this.textADPassword_TextChanged);
            this.textADPassword.Validating += new System.ComponentModel.CancelEventHandler(this.textADPassword_Validating);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(53, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 30;
            this.label3.Text = "AD URL:";
            // 
            // textADUserName
            // 
            this.textADUserName.Location = new System.Drawing.Point(109, 29);
            this.textADUserName.Name = "textADUserName";
            this.textADUserName.Size = new System.Drawing.Size(225, 20);
            this.textADUserName.TabIndex = 4;
            this.textADUserName.TextChanged += new System.EventHandler(this.textADUserName_TextChanged);
            this.textADUserName.Validating += new System.ComponentModel.CancelEventHandler(this.textADUserName_Validating);
            // 
            // textADURL
            // 
            this.textADURL.Location = new System.Drawing.Point(109, 3);
            this.textADURL.Name = "textADURL";
            this.textADURL.Size = new System.Drawing.Size(225, 20);
            this.textADURL.TabIndex = 3;
            this.textADURL.TextChanged += new System.EventHandler(this.textADURL_TextChanged);
            this.textADURL.Validating += new System.ComponentModel.CancelEventHandler(this.textADURL_Validating);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(43, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 13);
            this.label4.TabIndex = 32;
            this.label4.Text = "UserName:";
            // 
            // cbAWSAthenaConnection
            // 
            this.cbAWSAthenaConnection.AutoSize = true;
            this.cbAWSAthenaConnection.Location = new System.Drawing.Point(0, 3);
            this.cbAWSAthenaConnection.Name = "cbAWSAthenaConnection";
            this.cbAWSAthenaConnection.Size = new System.Drawing.Size(227, 17);
            this.cbAWSAthenaConnection.TabIndex = 40;
            this.cbAWSAthenaConnection.Text = "AWS System Manager Athena Connection";
            this.cbAWSAthenaConnection.UseVisualStyleBackColor = true;
            this.cbAWSAthenaConnection.CheckedChanged += new System.EventHandler(this.cbAWSAthenaConnection_CheckedChanged);
            this.cbAWSAthenaConnection.Validating += new System.ComponentModel.CancelEventHandler(this.cbAWSAthenaConnection_Validating);
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Enabled = false;
            this.checkBox2.Location = new System.Drawing.Point(157, 15);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(221, 17);
            this.checkBox2.TabIndex = 41;
            this.checkBox2.Text = "Oracle L3 Normalize Enabled (VIA config)";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.Visible = false;
            // 
            // plAWSAthenaConnection
            // 
            this.plAWSAthenaConnection.Controls.Add(this.plAWSEncryption);
            this.plAWSAthenaConnection.Controls.Add(this.cbAthenaEncryption);
            this.plAWSAthenaConnection.Controls.Add(this.selAWSRegions);
            this.plAWSAthenaConnection.Controls.Add(this.checkBox2);
            this.plAWSAthenaConnection.Controls.Add(this.label8);
            this.plAWSAthenaConnection.Controls.Add(this.label10);
            this.plAWSAthenaConnection.Controls.Add(this.label9);
            this.plAWSAthenaConnection.Controls.Add(this.textAthenaDatabase);
            this.plAWSAthenaConnection.Controls.Add(this.textQueryResultLocation);
            this.plAWSAthenaConnection.Controls.Add(this.cbAWSAthenaConnection);
            this.plAWSAthenaConnection.Location = new System.Drawing.Point(0, 176);
            this.plAWSAthenaConnection.Name = "plAWSAthenaConnection";
            this.plAWSAthenaConnection.Size = new System.Drawing.Size(381, 205);
            this.plAWSAthenaConnection.TabIndex = 38;
            // 
            // plAWSEncryption
            // 
            this.plAWSEncryption.Controls.Add(this.selKMS_EncryptionOption);
            this.plAWSEncryption.Controls.Add(this.label14);
            this.plAWSEncryption.Controls.Add(this.label15);
            this.plAWSEncryption.Controls.Add(this.tbKMS_KeyID);
            this.plAWSEncryption.Location = new System.Drawing.Point(0, 129);
            this.plAWSEncryption.Name = "plAWSEncryption";
            this.plAWSEncryption.Size = new System.Drawing.Size(381, 65);
            this.plAWSEncryption.TabIndex = 39;
            // 
            // selKMS_EncryptionOption
            // 
            this.selKMS_EncryptionOption.FormattingEnabled = true;
            this.selKMS_EncryptionOption.Items.AddRange(new object[] {
            "CSE_KMS",
            "SSE_KMS",
            "SSE_S3"});
            this.selKMS_EncryptionOption.Location = new System.Drawing.Point(109, 32);
            this.selKMS_EncryptionOption.Name = "selKMS_EncryptionOption";
            this.selKMS_EncryptionOption.Size = new System.Drawing.Size(225, 21);
            this.selKMS_EncryptionOption.TabIndex = 35;
            this.selKMS_EncryptionOption.SelectedIndexChanged += new System.EventHandler(this.selKMS_EncryptionOption_SelectedIndexChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(62, 35);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(41, 13);
            this.label14.TabIndex = 34;
            this.label14.Text = "Option:";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(37, 6);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(66, 13);
            this.label15.TabIndex = 30;
            this.label15.Text = "KMS Key Id:";
            // 
            // tbKMS_KeyID
            // 
            this.tbKMS_KeyID.Location = new System.Drawing.Point(109, 3);
            this.tbKMS_KeyID.Name = "tbKMS_KeyID";
            this.tbKMS_KeyID.Size = new System.Drawing.Size(225, 20);
            this.tbKMS_KeyID.TabIndex = 3;
            this.tbKMS_KeyID.TextChanged += new System.EventHandler(this.tbKMS_KeyID_TextChanged);
            this.tbKMS_KeyID.Validating += new System.ComponentModel.CancelEventHandler(this.tbKMS_KeyID_Validating);
            // 
            // cbAthenaEncryption
            // 
            this.cbAthenaEncryption.AutoSize = true;
            this.cbAthenaEncryption.Location = new System.Drawing.Point(13, 106);
            this.cbAthenaEncryption.Name = "cbAthenaEncryption";
            this.cbAthenaEncryption.Size = new System.Drawing.Size(76, 17);
            this.cbAthenaEncryption.TabIndex = 45;
            this.cbAthenaEncryption.Text = "Encryption";
            this.cbAthenaEncryption.UseVisualStyleBackColor = true;
            this.cbAthenaEncryption.CheckedChanged += new System.EventHandler(this.cbAWSEncryption_CheckedChanged);
            // 
            // selAWSRegions
            // 
            this.selAWSRegions.FormattingEnabled = true;
            this.selAWSRegions.Location = new System.Drawing.Point(109, 79);
            this.selAWSRegions.Name = "selAWSRegions";
            this.selAWSRegions.Size = new System.Drawing.Size(225, 21);
            this.selAWSRegions.TabIndex = 35;
            this.selAWSRegions.TextChanged += new System.EventHandler(this.selAWSRegions_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(93, 13);
            this.label8.TabIndex = 30;
            this.label8.Text = "Athena Database:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(59, 82);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(44, 13);
            this.label10.TabIndex = 34;
            this.label10.Text = "Region:";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 55);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(106, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "QueryResultLocation";
            // 
            // textAthenaDatabase
            // 
            this.textAthenaDatabase.Location = new System.Drawing.Point(109, 26);
            this.textAthenaDatabase.Name = "textAthenaDatabase";
            this.textAthenaDatabase.Size = new System.Drawing.Size(225, 20);
            this.textAthenaDatabase.TabIndex = 3;
            this.textAthenaDatabase.TextChanged += new System.EventHandler(this.textAthenaDatabase_TextChanged);
            this.textAthenaDatabase.Validating += new System.ComponentModel.CancelEventHandler(this.textAthenaDatabase_Validating);
            // 
            // textQueryResultLocation
            // 
            this.textQueryResultLocation.Location = new System.Drawing.Point(109, 52);
            this.textQueryResultLocation.Name = "textQueryResultLocation";
            this.textQueryResultLocation.Size = new System.Drawing.Size(225, 20);
            this.textQueryResultLocation.TabIndex = 4;
            this.textQueryResultLocation.TextChanged += new System.EventHandler(this.textQueryResultLocation_TextChanged);
            this.textQueryResultLocation.Validating += new System.ComponentModel.CancelEventHandler(this.textQueryResultLocation_Validating);
            // 
            // plScrollBorder
            // 
            this.plScrollBorder.AutoScroll = true;
            this.plScrollBorder.Controls.Add(this.plEC2Connection);
            this.plScrollBorder.Controls.Add(this.panel4);
            this.plScrollBorder.Controls.Add(this.plAccessKey);
            this.plScrollBorder.Controls.Add(this.plAWSAthenaConnection);
            this.plScrollBorder.Controls.Add(this.plActiveDirectory);
            this.plScrollBorder.Location = new System.Drawing.Point(0, 0);
            this.plScrollBorder.Name = "plScrollBorder";
            this.plScrollBorder.Size = new System.Drawing.Size(1007, 709);
            this.plScrollBorder.TabIndex = 42;
            // 
            // plEC2Connection
            // 
            this.plEC2Connection.Controls.Add(this.cbAwsEC2Connection);
            this.plEC2Connection.Controls.Add(this.plAWSRegions);
            this.plEC2Connection.Location = new System.Drawing.Point(0, 387);
            this.plEC2Connection.Name = "plEC2Connection";
            this.plEC2Connection.Size = new System.Drawing.Size(381, 213);
            this.plEC2Connection.TabIndex = 45;
            this.plEC2Connection.Visible = false;
            // 
            // cbAwsEC2Connection
            // 
            this.cbAwsEC2Connection.AutoSize = true;
            this.cbAwsEC2Connection.Location = new System.Drawing.Point(0, 3);
            this.cbAwsEC2Connection.Name = "cbAwsEC2Connection";
            this.cbAwsEC2Connection.Size = new System.Drawing.Size(151, 17);
            this.cbAwsEC2Connection.TabIndex = 43;
            this.cbAwsEC2Connection.Text = "AWS EC2 API Connection";
            this.cbAwsEC2Connection.UseVisualStyleBackColor = true;
            this.cbAwsEC2Connection.CheckedChanged += new System.EventHandler(this.cbAwsEC2Connection_CheckedChanged);
            this.cbAwsEC2Connection.Validating += new System.ComponentModel.CancelEventHandler(this.cbAwsRegionsEC2_Validating);
            // 
            // plAWSRegions
            // 
            this.plAWSRegions.Location = new System.Drawing.Point(0, 26);
            this.plAWSRegions.Name = "plAWSRegions";
            this.plAWSRegions.Size = new System.Drawing.Size(381, 173);
            this.plAWSRegions.TabIndex = 44;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.rbActiveDirectory);
            this.panel4.Controls.Add(this.rbAccessKey);
            this.panel4.Location = new System.Drawing.Point(0, 4);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(381, 24);
            this.panel4.TabIndex = 42;
            // 
            // AWSDatabaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.plScrollBorder);
            this.Name = "AWSDatabaseCtrl";
            this.Size = new System.Drawing.Size(1099, 771);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.plAccessKey.ResumeLayout(false);
            this.plAccessKey.PerformLayout();
            this.plActiveDirectory.ResumeLayout(false);
            this.plActiveDirectory.PerformLayout();
            this.plAWSAthenaConnection.ResumeLayout(false);
            this.plAWSAthenaConnection.PerformLayout();
            this.plAWSEncryption.ResumeLayout(false);
            this.plAWSEncryption.PerformLayout();
            this.plScrollBorder.ResumeLayout(false);
            this.plEC2Connection.ResumeLayout(false);
            this.plEC2Connection.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        public TextBox textSecretAccessKey;
        public TextBox textAccessKeyId;
        public Label label2;
        public Label label1;
        Panel plAccessKey;
        Panel plActiveDirectory;
        public Label label5;
        public TextBox textADPassword;
        public Label label3;
        public TextBox textADUserName;
        public TextBox textADURL;
        public Label label4;
        public Label label7;
        public TextBox textADPrincipalARN;
        public Label label6;
        public TextBox textADRoleARN;
        Panel plAWSAthenaConnection;
        public Label label10;
        public Label label8;
        public TextBox textQueryResultLocation;
        public TextBox textAthenaDatabase;
        public Label label9;
        Panel plScrollBorder;
        public RadioButton rbAccessKey;
        public RadioButton rbActiveDirectory;
        public CheckBox cbAWSAthenaConnection;
        public CheckBox checkBox2;
        Panel panel4;
        Panel plAWSRegions;
        public ComboBox selAWSRegions;
        public CheckBox cbAwsEC2Connection;
        public CheckBox cbAthenaEncryption;
        Panel plAWSEncryption;
        public ComboBox selKMS_EncryptionOption;
        public Label label14;
        public Label label15;
        public TextBox tbKMS_KeyID;
        Panel plEC2Connection;
    }
}
