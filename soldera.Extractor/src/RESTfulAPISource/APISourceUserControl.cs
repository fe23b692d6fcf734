/*
 * WinForms control that collects an API URL plus either a username and password or an API key,
 * showing one of two stacked panels according to the radio choice. Its factory methods read the
 * current text boxes into an APITaskDTO in three shapes: an ILMT source, an XSF file source used
 * for the UI connection test, and an anonymous source carrying a FactorConfig delegate. The two
 * test methods each build a DTO and pass it to a business TestConnection call.
 */
using System;
using System.Windows.Forms;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using soldera.Extractor.RESTfulAPITask;
using torsatra.Common.DTO.Jober.DataSource;

namespace soldera.Extractor.RESTfulAPISource
{
    public partial class APISourceUserControl : UserControl
    {
        public APISourceUserControl()
        {
            InitializeComponent();

            // UpdateWithAuth must run after InitializeComponent because both panels start hidden.
            // rbUPP is checked by default, so the username/password panel appears first.
            UpdateWithAuth();
        }

        #region test

        public string TestILMTConnection(string configFilePath)
        {
            SOLDERA.API.ILMT.ILMTTaskBussiness normILMTTaskBussiness = new SOLDERA.API.ILMT.ILMTTaskBussiness(new BussinessService());
            // The cast on the next statement relies on this factory placing an APISourceILMT in
            // Source. The config path is added only after the DTO is built.
            var aPITaskDTO = FactorILMTAPITaskDTO_Bussiness();

            ((APISourceILMT)aPITaskDTO.Source).ConfigFileNameRestAuth_Path = configFilePath;

            // The reply text is returned as is, and nothing here interprets it.
            string connectString = normILMTTaskBussiness.TestConnection(aPITaskDTO);

            return connectString;
        }

        public bool TestUIConnection(string xsfPuzzleConfig, Func<string, string > replaceConfigMacro)
        {
            var aPITaskDTO = FactorAPITaskDTO_Bussiness();

            var source = (XSFFileSource)aPITaskDTO.Source;
            // An empty URL stops the test with an exception rather than a false result.
            if (string.IsNullOrEmpty(source.ApiInUri)) throw new Exception("API URL is not specified");
            // The transform config is built from the caller's XSF config text and macro replacer,
            // then attached to the source before the connection test uses it.
            source.PuzzleTransConfigObject = RESTfulAPITaskBussiness.FactorConfig(new BussinessService(), xsfPuzzleConfig, aPITaskDTO, replaceConfigMacro);

            string connectString = RESTfulAPIExtractor.normTaskBussiness.TestConnection(aPITaskDTO);

            // Returns true only when TestConnection gives back null or empty text.
            return string.IsNullOrEmpty(connectString);
        }

        private void UpdateWithAuth()
        {
            if (rbUPP.Checked)
            {
                panelUPP.Visible = true;
                panelAPIKey.Visible = false;
            }
            else if (rbAPIKey.Checked)
            {
                panelUPP.Visible = false;
                panelAPIKey.Visible = true;
            }
            else
            {
                // Throws if neither radio button is checked.
                throw new NotSupportedException();
            }
        }

        public APITaskDTO FactorILMTAPITaskDTO_Bussiness()
        {
            var normTaskParameter = new APITaskDTO();
            {//TaskDTO
                var aPISourceILMT=new APISourceILMT();
                {//Source
                    aPISourceILMT.Url = tbInputFolder.Text;

                    aPISourceILMT.Username = tbAPIUsername.Text;
                    aPISourceILMT.Pwd = tbAPIPassword.Text;

                    // The auth type is AuthCode when the API key option is selected and UPP
                    // otherwise. Only the key text is trimmed; the URL, username and password are
                    // used as typed.
                    aPISourceILMT.ApiInAuthType = rbAPIKey.Checked
                                                           ? APIAuthTypeOptions.AuthCode.ToString()
                                                           : APIAuthTypeOptions.UPP.ToString();
                    aPISourceILMT.ApiInKey = tbAPIKey.Text.Trim();
                    
                    normTaskParameter.Source = aPISourceILMT;
                };
            };

            return normTaskParameter;
        }
        public APITaskDTO FactorAPITaskDTO_Bussiness()
        {
            return new APITaskDTO
                       {
                           Source = new XSFFileSource
                                        {
                                            ApiInUri = tbInputFolder.Text,

                                            ApiInUserName = tbAPIUsername.Text,
                                            ApiInPassword = tbAPIPassword.Text,

                                            Rules = RulesOptions.Simple.ToString(),

                                            ApiInAuthType = rbAPIKey.Checked
                                                               ? APIAuthTypeOptions.AuthCode.ToString()
                                                               : APIAuthTypeOptions.UPP.ToString(),
                                            ApiInKey = tbAPIKey.Text.Trim()
                                        }
                       };
        }

        public APITaskDTO FactorAPITaskDTO()
        {
            // Has the same anonymous shape that RESTfulAPIAction produces, but is filled from the
            // text boxes. No auth type or key is included.
            return new APITaskDTO
                       {
                           Source = new 
                                        {
                                            Uri = tbInputFolder.Text,

                                            UserName = tbAPIUsername.Text,
                                            Password = tbAPIPassword.Text,

                                            FactorConfig = (System.Func<IBussinessService, string, APITaskDTO, System.Func<string, string>,PuzzleTransformConfig>)
                                            RESTfulAPITask.RESTfulAPITaskBussiness.FactorConfig
                                        }
                       };
        }

        /// <summary>
        /// Both radio buttons share this handler, so it fires for the button being unchecked and
        /// for the one being checked. UpdateWithAuth depends only on current state, so either call
        /// leaves the right panel visible.
        /// </summary>
        private void rbAuth_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWithAuth();
        }

        #endregion
    }
}
