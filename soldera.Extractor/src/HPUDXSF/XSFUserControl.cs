/*
 * Edits the settings of an XSF file source: a rule (move, delete or none), a batch size, and input
 * and output folders. FactorAPITaskDTO reads the controls into an APITaskDTO. TestUIConnection
 * first checks the shared folders that the chosen rule needs, then passes that DTO to
 * TORLENOTaskBussiness for a connection test. The rule buttons enable the output folder controls
 * only for Move.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using static soldera.Extractor.Util.GeneralResAdapter;
using SOLDERA.Common.API;
using torsatra.Common.DTO.Jober.DataSource;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using soldera.Extractor.RESTfulAPITask;

namespace soldera.Extractor.HPUDXSF
{
     public class XSFUserControl : UserControl
    {
         private System.ComponentModel.IContainer components = null;
         private System.Windows.Forms.Label label1;
         private System.Windows.Forms.Label label2;
         private System.Windows.Forms.Panel panel1;
         private System.Windows.Forms.RadioButton rbNone;
         private System.Windows.Forms.RadioButton rbDelete;
         private System.Windows.Forms.RadioButton rbMove;
         private System.Windows.Forms.NumericUpDown numBatchSize;
         private System.Windows.Forms.Label label3;
         private System.Windows.Forms.TextBox tbInputFolder;
         private System.Windows.Forms.TextBox tbOutputFolder;
         private System.Windows.Forms.Label label4;
         private System.Windows.Forms.Label label5;
         private System.Windows.Forms.Button btBrwInputUriStd;
         private System.Windows.Forms.Button btBrwOutputUriStd;

         public XSFUserControl()
         {
             InitializeComponent();
             // Runs after InitializeComponent, which builds the controls and caps Maximum at 2000
             // with a Minimum of -1. These two lines lift the cap and replace the designer's
             // starting value of 2000 with 800.
             this.numBatchSize.Maximum = Decimal.MaxValue;
             this.numBatchSize.Value = 800;
         }

         /// <summary>
         /// Returns false, with a message and focus on the matching box, at the first folder for
         /// which TrySharedFolder reports an error. Move checks both folders; Delete and None check
         /// only the input. When the folders pass, it builds the DTO, attaches the configuration
         /// from FactorConfig, and returns true only if TestConnection gives a null or empty error.
         /// </summary>
         public bool TestUIConnection(string xsfPuzzleConfig, Func<string,string> replaceConfigMacro)
         {
             if (rbMove.Checked)
             {
                 var inputError = RemoteEndpointHelper.TrySharedFolder(this.tbInputFolder.Text, null, null);
                 if (!string.IsNullOrWhiteSpace(inputError))
                 {
                     MessageBox.Show("XSF In:" + inputError);
                     this.tbInputFolder.Focus();
                     return false;
                 }

                 var outputError = RemoteEndpointHelper.TrySharedFolder(this.tbOutputFolder.Text, null, null);
                 if (!string.IsNullOrWhiteSpace(outputError))
                 {
                     MessageBox.Show("XSF Out:" + outputError);
                     this.tbOutputFolder.Focus();
                     return false;
                 }
             }
             else if (rbDelete.Checked)
             {
                 var inputError = RemoteEndpointHelper.TrySharedFolder(this.tbInputFolder.Text, null, null);
                 if (!string.IsNullOrWhiteSpace(inputError))
                 {
                     MessageBox.Show("XSF In:" + inputError);
                     this.tbInputFolder.Focus();
                     return false;
                 }
             }
             else if (rbNone.Checked)
             {
                 var inputError = RemoteEndpointHelper.TrySharedFolder(this.tbInputFolder.Text, null, null);
                 if (!string.IsNullOrWhiteSpace(inputError))
                 {
                     MessageBox.Show("XSF In:" + inputError);
                     this.tbInputFolder.Focus();
                     return false;
                 }
             }
             else
             {
                 // Reached only when no rule button is checked; the designer checks Move at start.
                 throw new NotSupportedException();
             }

             TORLENOTaskBussiness helper = new TORLENOTaskBussiness(xsfPuzzleConfig,AppDomain.CurrentDomain.BaseDirectory,replaceConfigMacro);
             var apiDTO = this.FactorAPITaskDTO();
             var xsfDTO = (XSFFileSource)apiDTO.Source;
             xsfDTO.PuzzleTransConfigObject = TORLENOTaskBussiness.FactorConfig(new soldera.Extractor.RESTfulAPITask.BussinessService(),xsfPuzzleConfig, apiDTO,replaceConfigMacro);
             string error = helper.TestConnection(apiDTO);
             return string.IsNullOrEmpty(error);
         }

        /// <summary>
        /// Wired to all three rule buttons. Each call reads the current state of all of them, so
        /// the result does not depend on which button raised the event.
        /// </summary>
        private void rbRule_CheckedChanged(object sender, EventArgs e)
        {
            if (rbMove.Checked)
            {
                this.btBrwInputUriStd.Enabled = this.tbInputFolder.Enabled = true;
                this.btBrwOutputUriStd.Enabled=this.tbOutputFolder.Enabled = true;
            }
            else if (rbDelete.Checked)
            {
                this.btBrwInputUriStd.Enabled = this.tbInputFolder.Enabled = true;
                this.btBrwOutputUriStd.Enabled = this.tbOutputFolder.Enabled = false;
            }
            else if (rbNone.Checked)
            {
                this.btBrwInputUriStd.Enabled = this.tbInputFolder.Enabled =  true;
                this.btBrwOutputUriStd.Enabled = this.tbOutputFolder.Enabled =  false;
            }
            else
            {
                throw new NotSupportedException();
            }

        }

        /// <summary>
        /// Includes the output folder even when its box is disabled. Rules is the enum member name
        /// as text, such as "Delete". The decimal is cast to int, so -1 stays -1, while a value
        /// above int.MaxValue throws OverflowException.
        /// </summary>
        public APITaskDTO FactorAPITaskDTO()
        {
            return new APITaskDTO
            {
                Source = new XSFFileSource
                {
                    InFolder = this.tbInputFolder.Text,
                    OutFolder = this.tbOutputFolder.Text,
                    BatchSize = (int)this.numBatchSize.Value ,
                    Rules = (rbMove.Checked? RulesOptions.Move : rbDelete.Checked? RulesOptions.Delete: RulesOptions.None).ToString()
                }
            };
            
        }

        /// <summary>
        /// Drops the decimal point key so only whole batch sizes are typed; the minus sign still
        /// passes, so -1 can be entered.
        /// </summary>
        private void numBatchSize_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '.')
            {
                e.Handled = true;
            }
        }

        private void btBrwInputUriStd_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            DialogResult result = folderDialog.ShowDialog();
            // Cancelling the dialog leaves the current text unchanged.
            if (result == DialogResult.OK) this.tbInputFolder.Text = folderDialog.SelectedPath;
        }

        private void btBrwOutputUriStd_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            DialogResult result = folderDialog.ShowDialog();
            if (result == DialogResult.OK) this.tbOutputFolder.Text = folderDialog.SelectedPath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Minimum array encodes -1 through the sign bit of its last element; the constructor
        /// overrides Maximum and Value afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbNone = new System.Windows.Forms.RadioButton();
            this.rbDelete = new System.Windows.Forms.RadioButton();
            this.rbMove = new System.Windows.Forms.RadioButton();
            this.numBatchSize = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.tbInputFolder = new System.Windows.Forms.TextBox();
            this.tbOutputFolder = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.btBrwInputUriStd = new System.Windows.Forms.Button();
            this.btBrwOutputUriStd = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBatchSize)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(37, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Rules:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Batch size:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbNone);
            this.panel1.Controls.Add(this.rbDelete);
            this.panel1.Controls.Add(this.rbMove);
            this.panel1.Location = new System.Drawing.Point(69, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(239, 23);
            this.panel1.TabIndex = 3;
            // 
            // rbNone
            // 
            this.rbNone.AutoSize = true;
            this.rbNone.Location = new System.Drawing.Point(170, 3);
            this.rbNone.Name = "rbNone";
            this.rbNone.Size = new System.Drawing.Size(51, 17);
            this.rbNone.TabIndex = 2;
            this.rbNone.Text = "None";
            this.rbNone.UseVisualStyleBackColor = true;
            this.rbNone.CheckedChanged += new System.EventHandler(this.rbRule_CheckedChanged);
            // 
            // rbDelete
            // 
            this.rbDelete.AutoSize = true;
            this.rbDelete.Location = new System.Drawing.Point(85, 3);
            this.rbDelete.Name = "rbDelete";
            this.rbDelete.Size = new System.Drawing.Size(79, 17);
            this.rbDelete.TabIndex = 1;
            this.rbDelete.Text = "Delete XSF";
            this.rbDelete.UseVisualStyleBackColor = true;
            this.rbDelete.CheckedChanged += new System.EventHandler(this.rbRule_CheckedChanged);
            // 
            // rbMove
            // 
            this.rbMove.AutoSize = true;
            this.rbMove.Checked = true;
            this.rbMove.Location = new System.Drawing.Point(4, 3);
            this.rbMove.Name = "rbMove";
            this.rbMove.Size = new System.Drawing.Size(75, 17);
            this.rbMove.TabIndex = 0;
            this.rbMove.TabStop = true;
            this.rbMove.Text = "Move XSF";
            this.rbMove.UseVisualStyleBackColor = true;
            this.rbMove.CheckedChanged += new System.EventHandler(this.rbRule_CheckedChanged);
            // 
            // numBatchSize
            // 
            this.numBatchSize.Location = new System.Drawing.Point(69, 33);
            this.numBatchSize.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numBatchSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.numBatchSize.Name = "numBatchSize";
            this.numBatchSize.Size = new System.Drawing.Size(79, 20);
            this.numBatchSize.TabIndex = 4;
            this.numBatchSize.ThousandsSeparator = true;
            this.numBatchSize.Value = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numBatchSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numBatchSize_KeyPress);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(154, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(69, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "(-1=unlimited)";
            // 
            // tbInputFolder
            // 
            this.tbInputFolder.Location = new System.Drawing.Point(69, 60);
            this.tbInputFolder.Name = "tbInputFolder";
            this.tbInputFolder.Size = new System.Drawing.Size(225, 20);
            this.tbInputFolder.TabIndex = 6;
            // 
            // tbOutputFolder
            // 
            this.tbOutputFolder.Location = new System.Drawing.Point(69, 86);
            this.tbOutputFolder.Name = "tbOutputFolder";
            this.tbOutputFolder.Size = new System.Drawing.Size(225, 20);
            this.tbOutputFolder.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(42, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "XSF In:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(4, 89);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "XSF Out:";
            // 
            // btBrwInputUriStd
            // 
            this.btBrwInputUriStd.Location = new System.Drawing.Point(305, 59);
            this.btBrwInputUriStd.Name = "btBrwInputUriStd";
            this.btBrwInputUriStd.Size = new System.Drawing.Size(62, 21);
            this.btBrwInputUriStd.TabIndex = 31;
            this.btBrwInputUriStd.Text = "Browse...";
            this.btBrwInputUriStd.UseVisualStyleBackColor = true;
            this.btBrwInputUriStd.Click += new System.EventHandler(this.btBrwInputUriStd_Click);
            // 
            // btBrwOutputUriStd
            // 
            this.btBrwOutputUriStd.Location = new System.Drawing.Point(305, 85);
            this.btBrwOutputUriStd.Name = "btBrwOutputUriStd";
            this.btBrwOutputUriStd.Size = new System.Drawing.Size(62, 21);
            this.btBrwOutputUriStd.TabIndex = 32;
            this.btBrwOutputUriStd.Text = "Browse...";
            this.btBrwOutputUriStd.UseVisualStyleBackColor = true;
            this.btBrwOutputUriStd.Click += new System.EventHandler(this.btBrwOutputUriStd_Click);
            // 
            // XSFUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btBrwOutputUriStd);
            this.Controls.Add(this.btBrwInputUriStd);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.tbOutputFolder);
            this.Controls.Add(this.tbInputFolder);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numBatchSize);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "XSFUserControl";
            this.Size = new System.Drawing.Size(380, 142);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBatchSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
