/*
 * Exposes a view's visibility switch, message text box and task button.
 */
using System.Windows.Forms;

namespace soldera.Extractor.GeneralResResolve
{
    public interface IResolver
    {
        void SetVisible(bool value);
        TextBoxBase GetMessageBox();
        ButtonBase GetTaskButton();
    }
}
