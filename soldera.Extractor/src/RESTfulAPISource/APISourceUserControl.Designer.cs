using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace soldera.Extractor.RESTfulAPISource
{
    partial class APISourceUserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbAPIKey = new System.Windows.Forms.RadioButton();
            this.rbUPP = new System.Windows.Forms.RadioButton();
            this.tbInputFolder = new System.Windows.Forms.TextBox();
            this.tbAPIKey = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panelAPIKey = new System.Windows.Forms.Panel();
            this.panelUPP = new System.Windows.Forms.Panel();
            this.tbAPIPassword = new System.Windows.Forms.TextBox();
            this.lbAPIPassword = new System.Windows.Forms.Label();
            this.tbAPIUsername = new System.Windows.Forms.TextBox();
            this.lbAPIUsername = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panelAPIKey.SuspendLayout();
            this.panelUPP.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "API URL:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Authentication:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbAPIKey);
            this.panel1.Controls.Add(this.rbUPP);
            this.panel1.Location = new System.Drawing.Point(79, 31);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(239, 23);
            this.panel1.TabIndex = 3;
            // 
            // rbAPIKey
            // 
            this.rbAPIKey.AutoSize = true;
            this.rbAPIKey.Location = new System.Drawing.Point(129, 3);
            this.rbAPIKey.Name = "rbAPIKey";
            this.rbAPIKey.Size = new System.Drawing.Size(63, 17);
            this.rbAPIKey.TabIndex = 1;
            this.rbAPIKey.Text = "API Key";
            this.rbAPIKey.UseVisualStyleBackColor = true;
            this.rbAPIKey.CheckedChanged += new System.EventHandler(this.rbAuth_CheckedChanged);
            // 
            // rbUPP
            // 
            this.rbUPP.AutoSize = true;
            this.rbUPP.Checked = true;
            this.rbUPP.Location = new System.Drawing.Point(3, 3);
            this.rbUPP.Name = "rbUPP";
            this.rbUPP.Size = new System.Drawing.Size(124, 17);
            this.rbUPP.TabIndex = 0;
            this.rbUPP.TabStop = true;
            this.rbUPP.Text = "Username/Password";
            this.rbUPP.UseVisualStyleBackColor = true;
            this.rbUPP.CheckedChanged += new System.EventHandler(this.rbAuth_CheckedChanged);
            // 
            // tbInputFolder
            // 
            this.tbInputFolder.Location = new System.Drawing.Point(79, 8);
            this.tbInputFolder.Name = "tbInputFolder";
            this.tbInputFolder.Size = new System.Drawing.Size(225, 20);
            this.tbInputFolder.TabIndex = 6;
            // 
            // tbAPIKey
            // 
            this.tbAPIKey.Location = new System.Drawing.Point(71, 3);
            this.tbAPIKey.Multiline = true;
            this.tbAPIKey.Name = "tbAPIKey";
            this.tbAPIKey.Size = new System.Drawing.Size(211, 46);
            this.tbAPIKey.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(5, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "API Key:";
            // 
            // panelAPIKey
            // 
            this.panelAPIKey.Controls.Add(this.tbAPIKey);
            this.panelAPIKey.Controls.Add(this.label4);
            this.panelAPIKey.Location = new System.Drawing.Point(-1, 60);
            this.panelAPIKey.Name = "panelAPIKey";
            this.panelAPIKey.Size = new System.Drawing.Size(364, 50);
            this.panelAPIKey.TabIndex = 9;
            this.panelAPIKey.Visible = false;
            // 
            // panelUPP
            // 
            this.panelUPP.Controls.Add(this.tbAPIPassword);
            this.panelUPP.Controls.Add(this.lbAPIPassword);
            this.panelUPP.Controls.Add(this.tbAPIUsername);
            this.panelUPP.Controls.Add(this.lbAPIUsername);
            this.panelUPP.Location = new System.Drawing.Point(-1, 60);
            this.panelUPP.Name = "panelUPP";
            this.panelUPP.Size = new System.Drawing.Size(364, 50);
            this.panelUPP.TabIndex = 10;
            this.panelUPP.Visible = false;
            // 
            // tbAPIPassword
            // 
            this.tbAPIPassword.Location = new System.Drawing.Point(79, 29);
            this.tbAPIPassword.Name = "tbAPIPassword";
            this.tbAPIPassword.PasswordChar = '*';
            this.tbAPIPassword.Size = new System.Drawing.Size(225, 20);
            this.tbAPIPassword.TabIndex = 10;
            // 
            // lbAPIPassword
            // 
            this.lbAPIPassword.AutoSize = true;
            this.lbAPIPassword.Location = new System.Drawing.Point(6, 32);
            this.lbAPIPassword.Name = "lbAPIPassword";
            this.lbAPIPassword.Size = new System.Drawing.Size(56, 13);
            this.lbAPIPassword.TabIndex = 9;
            this.lbAPIPassword.Text = "Password:";
            // 
            // tbAPIUsername
            // 
            this.tbAPIUsername.Location = new System.Drawing.Point(79, 3);
            this.tbAPIUsername.Name = "tbAPIUsername";
            this.tbAPIUsername.Size = new System.Drawing.Size(225, 20);
            this.tbAPIUsername.TabIndex = 8;
            // 
            // lbAPIUsername
            // 
            this.lbAPIUsername.AutoSize = true;
            this.lbAPIUsername.Location = new System.Drawing.Point(5, 6);
            this.lbAPIUsername.Name = "lbAPIUsername";
            this.lbAPIUsername.Size = new System.Drawing.Size(58, 13);
            this.lbAPIUsername.TabIndex = 7;
            this.lbAPIUsername.Text = "Username:";
            // 
            // APISourceUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelUPP);
            this.Controls.Add(this.panelAPIKey);
            this.Controls.Add(this.tbInputFolder);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "APISourceUserControl";
            this.Size = new System.Drawing.Size(364, 142);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelAPIKey.ResumeLayout(false);
            this.panelAPIKey.PerformLayout();
            this.panelUPP.ResumeLayout(false);
            this.panelUPP.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbAPIKey;
        private System.Windows.Forms.RadioButton rbUPP;
        private TextBox tbInputFolder;
        private TextBox tbAPIKey;
        private Label label4;
        private Panel panelAPIKey;
        private Panel panelUPP;
        private TextBox tbAPIUsername;
        private Label lbAPIUsername;
        private TextBox tbAPIPassword;
        private Label lbAPIPassword;

    }
}
