/*
 * Supplies a caller with a database connection, a schema reader and a filter manager, and exposes
 * the window controls for connection title, output text and output format.
 */
using soldera.Extractor.DAO;
using soldera.Normalize.Encryption.Common;
using System.IO;
using System.Windows.Forms;

namespace soldera.Extractor.DBResResolve
{
    public interface IResolver
    {
        IDatabase FactorIDatabase();
        StreamReader FactorSchemaReader();
        FilterManager FactorFilterManager();
        void SetVisible(bool value);
        void SetConnTitle(string value);
        void SetOutput(string value);
        string GetOutput();
        TextBoxBase GetOutputTextBox();
        ButtonBase GetTaskButton();
        string GetOutputFormat();
    }
}
