/*
 * Adapts a list control and a schema list-bind object to the resolver contract by storing
 * caller-supplied delegates and forwarding each call to them. The database is built from the
 * list's selected value at call time. The schema reader comes from the bound object's selected
 * extractor config. Every filter request yields a new empty encryption manager.
 */
using System;
using soldera.Extractor.DAO;
using soldera.Extractor.Util;
using System.IO;
using System.Windows.Forms;
using soldera.Normalize.Encryption.Common;
using soldera.Normalize;
using System.Xml.Serialization;

namespace soldera.Extractor.DBResResolve
{
    public class ListBindResolver : IResolver
    {
        private Func<String, IDatabase> pointerFactorIDatabase;

        /// <summary>
        /// Every argument is stored as given with no null check, so a null delegate only fails
        /// later, when the method that forwards to it is called.
        /// </summary>
        public ListBindResolver(Func<String, IDatabase> pointerFactorIDatabase, ListControl listControl, DBResAdapter.InternalSchemaListBind internalListBind, Action<bool> pointerSetVisible, Action<String> pointerSetConnTitle, Action<String> pointerSetOutput, Func<String> pointerGetOutput, Func<TextBoxBase> pointerGetMessageBox, Func<ButtonBase> pointerGetTaskButton, Func<String> pointerGetOutputFormat)
        {
            this.pointerFactorIDatabase = pointerFactorIDatabase;
            this.listControl = listControl;
            this.internalListBind = internalListBind;
            this.pointerSetVisible = pointerSetVisible;
            this.pointerSetConnTitle = pointerSetConnTitle;
            this.pointerSetOutput = pointerSetOutput;
            this.pointerGetOutput = pointerGetOutput;
            this.pointerGetMessageBox = pointerGetMessageBox;
            this.pointerGetTaskButton = pointerGetTaskButton;
            this.pointerGetOutputFormat = pointerGetOutputFormat;
        }

        #region ListBind

        private ListControl listControl;

        private DBResAdapter.InternalSchemaListBind internalListBind;

        public IDatabase FactorIDatabase()
        {
            // SelectedValue is read on each call, so the database follows whatever is selected
            // now. With nothing selected, SelectedValue is null and ToString throws a
            // NullReferenceException.
            return pointerFactorIDatabase(listControl.SelectedValue.ToString());
        }

        public StreamReader FactorSchemaReader()
        {
            // Whatever config is selected in the bound object at call time decides which reader is
            // returned.
            return internalListBind.FactorSelectedExtractorConfigReader();
        }

        public FilterManager FactorFilterManager()
        {
            // A new instance is made on every call, so no filter manager is shared between
            // callers.
            return new DBResAdapter.EmptyEncryptionManager();
        }

        #endregion

        #region IResolver

        private Action<bool> pointerSetVisible;

        private Action<String> pointerSetConnTitle;

        private Action<String> pointerSetOutput;

        private Func<String> pointerGetOutput;

        private Func<TextBoxBase> pointerGetMessageBox;

        private Func<ButtonBase> pointerGetTaskButton;

        private Func<String> pointerGetOutputFormat;

        public void SetVisible(bool value)
        {
            pointerSetVisible(value);
        }

        public void SetConnTitle(String value)
        {
            pointerSetConnTitle(value);
        }

        public void SetOutput(String value)
        {
            pointerSetOutput(value);
        }

        public String GetOutput()
        {
            return pointerGetOutput();
        }

        public TextBoxBase GetOutputTextBox()
        {
            // The text box comes from the message-box delegate given to the constructor, and this
            // resolver exposes it as the output text box.
            return pointerGetMessageBox();
        }

        public ButtonBase GetTaskButton()
        {
            return pointerGetTaskButton();
        }

        public String GetOutputFormat()
        {
            return pointerGetOutputFormat();
        }
        #endregion
    }
}
