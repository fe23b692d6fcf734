using System.ComponentModel;
using System.Windows.Forms;
using soldera.Extractor.Util;

namespace soldera.Extractor.DBType
{
    /// <summary>
    /// Base of the database input controls: the connection values the resolver reads, filled by
    /// the derived control's fields, and the shared error provider.
    /// </summary>
    public class BDTypeCtrl : UserControl
    {
        protected ErrorProvider errorProvider1;

        public string HostName { get; set; }
        public string Catalog { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public bool IntegratedSecurity { get; set; }

        public BDTypeCtrl()
        {
            errorProvider1 = new ErrorProvider { ContainerControl = this };
            Port = GetDefaultPort();
        }

        public virtual int GetDefaultPort()
        {
            return 0;
        }

        protected void TextBoxValidatingNull(object sender, CancelEventArgs e, ErrorProvider errorProvider, string errorText)
        {
            GeneralResAdapter.WinFormHelper.TextBoxValidatorCheckNull(sender, e, errorProvider, errorText);
        }
    }
}
