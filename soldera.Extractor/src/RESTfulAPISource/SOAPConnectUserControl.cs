/*
 * A settings panel for a SOAP source that lets the user pick between username/password and API-key
 * authentication and then packs the entered values into an APITaskDTO. The constructor and the
 * radio buttons' change handler both call UpdateWithAuth, which shows the input panel for the
 * checked choice and hides the other. FactorAPITaskDTO reads the URL, username and password boxes
 * when the caller asks for the task data.
 */
using SOLDERA.Common.API;
using System;
using System.Windows.Forms;

namespace soldera.Extractor.RESTfulAPISource
{
    public partial class SOAPConnectUserControl : UserControl
    {
        public SOAPConnectUserControl()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the panels match the button the designer checks
            // first (Username/Password).
            UpdateWithAuth();
        }

        private void UpdateWithAuth()
        {
            // The two buttons share one panel, so one is normally checked; if neither is, this
            // throws NotSupportedException.
            if (this.rbUPP.Checked == true)
            {
                this.panelUPP.Visible = true;
                this.panelAPIKey.Visible = false;
            }
            else if (this.rbAPIKey.Checked == true)
            {
                this.panelUPP.Visible = false;
                this.panelAPIKey.Visible = true;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public APITaskDTO FactorAPITaskDTO()
        {
            var apiDTO = new APITaskDTO();
            // The URL is trimmed but the username and password are taken exactly as typed; the
            // anonymous object becomes Source.
            var source = new { Url = this.tbSOAPInputFolder.Text.ToString().Trim(), Username = this.tbSOAPAPIUsername.Text, Password = this.tbSOAPAPIPassword.Text };
            apiDTO.Source = source;
            return apiDTO;

        }

        /// <summary>
        /// Both radio buttons are wired to this handler, so it runs when either one is checked or
        /// unchecked.
        /// </summary>
        private void rbAuth_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWithAuth();
        }
    }
}
