/*
 * Two resolvers that provide visibility switching, a message box and a task button.
 * GeneralResolver forwards each call to delegates given at construction. DBResolver forwards to a
 * DBResAdapter and serves that adapter's output text box as its message box.
 */
using System;
using soldera.Extractor.Util;
using soldera.Extractor.DAO;
using Newtonsoft.Json;
using SOLDERALog;
using torsatra.Common.Util;
using System.Xml.Serialization;
using System.Windows.Forms;
using soldera.Normalize.Encryption.Common;
using torsatra.Common;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace soldera.Extractor.GeneralResResolve
{
    public class GeneralResolver : IResolver
    {
        #region POINTER

        private Action<bool> pointerSetVisible;

        private Func<TextBoxBase> pointerGetMessageBox;

        private Func<ButtonBase> pointerGetTaskButton;

        /// <summary>
        /// The delegates are stored unchecked and invoked afresh on each call, so the controls they
        /// return can differ between calls.
        /// </summary>
        public GeneralResolver(Action<bool> pointerSetVisible, Func<TextBoxBase> pointerGetMessageBox, Func<ButtonBase> pointerGetTaskButton)
        {
            this.pointerSetVisible = pointerSetVisible;
            this.pointerGetMessageBox = pointerGetMessageBox;
            this.pointerGetTaskButton = pointerGetTaskButton;
        }

        #endregion

        #region IResolver

        public void SetVisible(bool value)
        {
            pointerSetVisible(value);
        }

        public TextBoxBase GetMessageBox()
        {
            return pointerGetMessageBox();
        }

        public ButtonBase GetTaskButton()
        {
            return pointerGetTaskButton();
        }

        #endregion
    }

    public class DBResolver : IResolver
    {
        private DBResAdapter dbResAdapter;

        public DBResolver(DBResAdapter dbResAdapter) 
        {
            this.dbResAdapter = dbResAdapter;
        }

        #region IResolver

        public void SetVisible(bool value)
        {
            dbResAdapter.SetVisible(value);
        }

        public TextBoxBase GetMessageBox()
        {
            // The database adapter names its message area an output text box, and that is the box
            // GetMessageBox callers receive here.
            return dbResAdapter.GetOutputTextBox();
        }

        public ButtonBase GetTaskButton()
        {
            return dbResAdapter.GetTaskButton();
        }

        #endregion
    }
}
