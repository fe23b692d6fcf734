/*
 * Builds the database, schema-reader and filter objects that the extractor needs. The connection
 * values come from delegates given to the constructor, and UI changes go back out through other
 * delegates. FactorIDatabase picks a database class from the connection-type string and copies
 * credentials from the input control. It then sets host, catalog and port the same way for every
 * type. FactorSchemaReader opens the schema file, FactorFilterManager builds a new
 * EncryptionManager, and the other methods just forward to their delegates. No value is cached:
 * each call invokes its delegate again, so the form's current state is read each time.
 */
using System;
using System.IO;
using soldera.Extractor.DAO;
using System.Windows.Forms;
using soldera.Extractor.DBType;
using soldera.Extractor.I18N;
using soldera.Normalize.Encryption;
using soldera.Normalize.Encryption.Common;

namespace soldera.Extractor.DBResResolve
{
    public class DirectTypedResolver : IResolver
    {
        /// <summary>
        /// Stores each delegate without checking for null. A null delegate only fails when the
        /// method that uses it is called.
        /// </summary>
        public DirectTypedResolver(Func<string> pointerGetConnectType, Func<BDTypeCtrl> pointerGetInputForm, Func<string> pointerGetSchemaFile, Action<bool> pointerSetVisible, Action<string> pointerSetConnTitle, Action<string> pointerSetOutput, Func<string> pointerGetOutput, Func<TextBoxBase> pointerGetMessageBox, Func<ButtonBase> pointerGetTaskButton, Func<string> pointerGetOutputFormat)
        {
            this.pointerGetConnectType = pointerGetConnectType;
            this.pointerGetInputForm = pointerGetInputForm;
            this.pointerGetSchemaFile = pointerGetSchemaFile;
            this.pointerSetVisible = pointerSetVisible;
            this.pointerSetConnTitle = pointerSetConnTitle;
            this.pointerSetOutput = pointerSetOutput;
            this.pointerGetOutput = pointerGetOutput;
            this.pointerGetMessageBox = pointerGetMessageBox;
            this.pointerGetTaskButton = pointerGetTaskButton;
            this.pointerGetOutputFormat = pointerGetOutputFormat;
        }

        private Func<string> pointerGetConnectType;
        private Func<BDTypeCtrl> pointerGetInputForm;
        private Func<string> pointerGetSchemaFile;
        private Action<bool> pointerSetVisible;
        private Action<string> pointerSetConnTitle;
        private Action<string> pointerSetOutput;
        private Func<string> pointerGetOutput;
        private Func<TextBoxBase> pointerGetMessageBox;
        private Func<ButtonBase> pointerGetTaskButton;
        private Func<string> pointerGetOutputFormat;



        /// <summary>
        /// Returns a database object for the current connection type, filled from the control
        /// returned by pointerGetInputForm. A type that matches no case leaves db null, so the
        /// shared setter calls after the switch throw NullReferenceException.
        /// </summary>
        public IDatabase FactorIDatabase()
        {
            IDatabase db = null;
            BDTypeCtrl form = pointerGetInputForm();

            // ToUpper makes the match ignore case, so "MySql" reaches the "MYSQL" case. A null
            // connection type throws here.
            switch(pointerGetConnectType().ToUpper())
            {
                case "ORACLE":
                    db = new OracleDatabase();
                    db.SetUserID(form.UserID);
                    db.SetPassword(form.Password);
                    db.SetPort(form.Port);
                    break;
                case "MSSQLSERVER":
                {
                    var ss = new SQLServerDatabase();
                    // The as-cast expects the input control to be a SqlserverDatabaseCtrl. If it
                    // is not, formSql is null and the next line throws.
                    var formSql = form as SqlserverDatabaseCtrl;
                    // User ID, password, port, a 15-second timeout and PersistSecurityInfo "false"
                    // are applied only when wacheckBox is unchecked. When it is checked, only the
                    // integrated-security flag below reaches the object.
                    if (!formSql.wacheckBox.Checked)
                    {
                        ss.SetUserID(form.UserID);
                        ss.SetPassword(form.Password);
                        ss.SetPort(form.Port);
                        ss.ConnectTimeout = 15;
                        ss.PersistSecurityInfo = "false";
                    }
                    // Runs in both checkbox branches, so the form's IntegratedSecurity value is
                    // always copied.
                    ss.SetIntegratedSecurity(form.IntegratedSecurity);
                    db = ss;
                    break;
                }
                case "MYSQL":
                    db = new MysqlDatabase
                    {
                        ConnectTimeout = 15
                    };
                    db.SetUserID(form.UserID);
                    db.SetPassword(form.Password);
                    db.SetPort(form.Port);
                    break;
                // No port is set in this case; the shared SetPort after the switch supplies it.
                case "DB2":
                    db = new DB2Database();
                    db.SetUserID(form.UserID);
                    db.SetPassword(form.Password);
                    break;
                case "POSTGRES":
                    db = new PostgresDatabase();
                    db.SetUserID(form.UserID);
                    db.SetPassword(form.Password);
                    db.SetPort(form.Port);
                    break;
                case "ATHENA":
                    // Cast to AWSDatabaseCtrl. Every connection setting comes from that control's
                    // properties, not from SetUserID or SetPassword.
                    var athena = form as AWSDatabaseCtrl;
                    db = new AWSDatabase
                    {
                        Database = athena.Database,
                        Region = athena.Region,
                        OutputS3BucketName = athena.OutputS3BucketName,
                        ApiInAuthType = athena.ApiInAuthType,
                        AccessKeyID = athena.AccessKeyID,
                        SecretAccessKey = athena.SecretAccessKey,
                        AD_Url = athena.AD_Url,
                        AD_Username = athena.AD_Username,
                        AD_Password = athena.AD_Password,
                        AD_RoleARN = athena.AD_RoleARN,
                        AD_PrincipalARN = athena.AD_PrincipalARN,
                        AD_HttpProxy = athena.AD_HttpProxy,
                        EC2Connection = athena.EC2Connection,
                        TellaRo_UseTellaRoPassword = athena.TellaRo_UseTellaRoPassword,
                        TellaRo_UseCustomLDAPServer = athena.TellaRo_UseCustomLDAPServer,
                        SSO_SettingsOn = athena.SSO_SettingsOn,
                        SSO_UserName = athena.SSO_UserName,
                        SSO_Password = athena.SSO_Password,
                        SSO_Target = athena.SSO_Target,
                        KMS_KeyID = athena.KMS_KeyID,
                        KMS_EncryptionOption = athena.KMS_EncryptionOption,
                        TellaRo_SettingsOn = athena.TellaRo_SettingsOn,
                        TellaRo_Safe = athena.TellaRo_Safe,
                        TellaRo_AppID = athena.TellaRo_AppID,
                        TellaRo_Folder = athena.TellaRo_Folder,
                        TellaRo_CredFilePath = athena.TellaRo_CredFilePath
                    };
                    break;

            }


            // Applied after the switch for every type. SetPort repeats the per-case call, so each
            // type ends up with form.Port as its port.
            db.SetHostName(form.HostName);
            db.SetCatalog(form.Catalog);
            db.SetPort(form.Port);


            return db;
        }

        /// <summary>
        /// Throws a plain Exception with the resource message when the path from
        /// pointerGetSchemaFile does not exist. The caller owns the returned reader; disposing it
        /// also closes the underlying FileStream.
        /// </summary>
        public StreamReader FactorSchemaReader()
        {
            string inputFile = pointerGetSchemaFile();
            if (!File.Exists(inputFile))
            {
                throw new Exception(Resource.ConfigXmFileNotExists);
            }

            return new StreamReader(new FileStream(inputFile, FileMode.Open, FileAccess.Read));
        }

        public FilterManager FactorFilterManager()
        {
            // Each call returns a new EncryptionManager, so no filter state is shared between
            // callers.
            return new EncryptionManager();
        }

        public void SetVisible(bool value)
        {
            pointerSetVisible(value);
        }

        public void SetConnTitle(string value)
        {
            pointerSetConnTitle(value);
        }

        public void SetOutput(string value)
        {
            pointerSetOutput(value);
        }

        public string GetOutput()
        {
            return pointerGetOutput();
        }

        /// <summary>
        /// Returns the control that pointerGetMessageBox supplies, which the interface calls the
        /// output text box.
        /// </summary>
        public TextBoxBase GetOutputTextBox()
        {
            return pointerGetMessageBox();
        }

        public ButtonBase GetTaskButton()
        {
            return pointerGetTaskButton();
        }

        public string GetOutputFormat()
        {
            return pointerGetOutputFormat();
        }
    }

}
