using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace soldera.Extractor.DBType
{
    partial class OracleDatabaseCtrl
    {
        /// <summary> 
        /// 必需的設計工具變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所需的方法 - 請勿修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxServiceName = new System.Windows.Forms.TextBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.textBoxHost = new System.Windows.Forms.TextBox();
            this.txtSQLPassword = new System.Windows.Forms.TextBox();
            this.lblPwd = new System.Windows.Forms.Label();
            this.txtSQLUID = new System.Windows.Forms.TextBox();
            this.lblUserID = new System.Windows.Forms.Label();
            this.rbServiceName = new System.Windows.Forms.RadioButton();
            this.rbSID = new System.Windows.Forms.RadioButton();
            this.numericPORT = new System.Windows.Forms.NumericUpDown();
            this.lblPort = new System.Windows.Forms.Label();
            this.textBoxSID = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxServiceName
            // 
            this.textBoxServiceName.Location = new System.Drawing.Point(98, 51);
            this.textBoxServiceName.Name = "textBoxServiceName";
            this.textBoxServiceName.Size = new System.Drawing.Size(216, 20);
            this.textBoxServiceName.TabIndex = 3;
            this.textBoxServiceName.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxServiceName_Validating);
            // 
            // rbServiceName
            // 
            this.rbServiceName.AutoSize = true;
            this.rbServiceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rbServiceName.Location = new System.Drawing.Point(3, 53);
            this.rbServiceName.Name = "rbServiceName";
            this.rbServiceName.Size = new System.Drawing.Size(92, 17);
            this.rbServiceName.TabIndex = 22;
            this.rbServiceName.TabStop = true;
            this.rbServiceName.Text = "Service Name";
            this.rbServiceName.UseVisualStyleBackColor = true;
            this.rbServiceName.CheckedChanged += new System.EventHandler(this.rbServiceName_CheckedChanged);
            // 
            // rbSID
            // 
            this.rbSID.AutoSize = true;
            this.rbSID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rbSID.Location = new System.Drawing.Point(3, 28);
            this.rbSID.Name = "rbSID";
            this.rbSID.Size = new System.Drawing.Size(43, 17);
            this.rbSID.TabIndex = 20;
            this.rbSID.TabStop = true;
            this.rbSID.Text = "SID";
            this.rbSID.UseVisualStyleBackColor = true;
            this.rbSID.CheckedChanged += new System.EventHandler(this.rbSID_CheckedChanged);
            // 
            // numericPORT
            // 
            this.numericPORT.Location = new System.Drawing.Point(264, 3);
            this.numericPORT.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.numericPORT.Name = "numericPORT";
            this.numericPORT.Size = new System.Drawing.Size(50, 20);
            this.numericPORT.TabIndex = 1;
            this.numericPORT.Value = new decimal(new int[] {
            1521,
            0,
            0,
            0});
            this.numericPORT.Validating += new System.ComponentModel.CancelEventHandler(this.numericPORT_Validating);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPort.Location = new System.Drawing.Point(229, 8);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 26;
            this.lblPort.Text = "Port:";
            // 
            // textBoxSID
            // 
            this.textBoxSID.Location = new System.Drawing.Point(98, 28);
            this.textBoxSID.Name = "textBoxSID";
            this.textBoxSID.Size = new System.Drawing.Size(216, 20);
            this.textBoxSID.TabIndex = 2;
            this.textBoxSID.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxSID_Validating);
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHost.Location = new System.Drawing.Point(3, 7);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(63, 13);
            this.lblHost.TabIndex = 23;
            this.lblHost.Text = "Host Name:";
            // 
            // textBoxHost
            // 
            this.textBoxHost.Location = new System.Drawing.Point(98, 4);
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new System.Drawing.Size(125, 20);
            this.textBoxHost.TabIndex = 0;
            this.textBoxHost.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxHost_Validating);
            // 
            // txtSQLPassword
            // 
            this.txtSQLPassword.Location = new System.Drawing.Point(98, 99);
            this.txtSQLPassword.Name = "txtSQLPassword";
            this.txtSQLPassword.PasswordChar = '*';
            this.txtSQLPassword.Size = new System.Drawing.Size(216, 20);
            this.txtSQLPassword.TabIndex = 5;
            this.txtSQLPassword.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLPassword_Validating);
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new System.Drawing.Point(3, 103);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(56, 13);
            this.lblPwd.TabIndex = 40;
            this.lblPwd.Text = "Password:";
            // 
            // txtSQLUID
            // 
            this.txtSQLUID.Location = new System.Drawing.Point(98, 74);
            this.txtSQLUID.Name = "txtSQLUID";
            this.txtSQLUID.Size = new System.Drawing.Size(216, 20);
            this.txtSQLUID.TabIndex = 4;
            this.txtSQLUID.Validating += new System.ComponentModel.CancelEventHandler(this.txtSQLUID_Validating);
            // 
            // lblUserID
            // 
            this.lblUserID.AutoSize = true;
            this.lblUserID.Location = new System.Drawing.Point(3, 78);
            this.lblUserID.Name = "lblUserID";
            this.lblUserID.Size = new System.Drawing.Size(46, 13);
            this.lblUserID.TabIndex = 39;
            this.lblUserID.Text = "User ID:";
            // 
            // OracleDatabaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtSQLPassword);
            this.Controls.Add(this.lblPwd);
            this.Controls.Add(this.txtSQLUID);
            this.Controls.Add(this.lblUserID);
            this.Controls.Add(this.textBoxServiceName);
            this.Controls.Add(this.rbServiceName);
            this.Controls.Add(this.rbSID);
            this.Controls.Add(this.numericPORT);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.textBoxSID);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.textBoxHost);
            this.Name = "OracleDatabaseCtrl";
            this.Size = new System.Drawing.Size(329, 124);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPORT)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblHost;
        public System.Windows.Forms.TextBox txtSQLPassword;
        public System.Windows.Forms.Label lblPwd;
        public System.Windows.Forms.TextBox txtSQLUID;
        public System.Windows.Forms.Label lblUserID;
        public System.Windows.Forms.TextBox textBoxServiceName;
        public System.Windows.Forms.RadioButton rbServiceName;
        public System.Windows.Forms.RadioButton rbSID;
        public System.Windows.Forms.NumericUpDown numericPORT;
        public System.Windows.Forms.Label lblPort;
        public System.Windows.Forms.TextBox textBoxSID;
        public System.Windows.Forms.TextBox textBoxHost;
    }
}
