using System;
using System.IO;
using System.Xml.Linq;
using SOLDERALog;

namespace torsatra.Common.Util
{
    /// <summary>
    /// What FTPClient and SFTPClient share: the server taken from torsatra.transportation.config
    /// beside the program, the credentials, the remote folder and the progress handler.
    /// </summary>
    public abstract class TransportationClient
    {
        private const string ConfigFileName = "torsatra.transportation.config";

        protected string host;
        protected int port;
        protected string username;
        protected string password;
        protected string remotePath = ".";
        private FTPEventHandler handler;

        /// <summary>
        /// Reads host and port of the transport element ("ftp" or "sftp"). A missing file,
        /// element or attribute throws NullReferenceException, which the callers report as a
        /// missing transportation configuration.
        /// </summary>
        protected TransportationClient(string transport)
        {
            XElement server = null;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);
            try
            {
                server = XDocument.Load(path).Root.Element(transport);
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error("Load transportation configuration fail: " + path, e);
            }
            host = server.Attribute("host").Value;
            port = int.Parse(server.Attribute("port").Value);
        }

        public abstract void Connect();

        public abstract void Close();

        /// <summary>
        /// Opens a session with the stored credentials, enters the remote folder, and closes it.
        /// </summary>
        public bool Test()
        {
            string message;
            return TestWithMessage(out message);
        }

        public bool TestWithMessage(out string message)
        {
            try
            {
                Connect();
                message = "";
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
            finally
            {
                Close();
            }
        }

        public void SetHandler(FTPEventHandler handler)
        {
            this.handler = handler;
        }

        public FTPEventHandler GetHandler()
        {
            return handler;
        }

        /// <summary>
        /// Sets the remote folder that Connect enters; file names are taken relative to it.
        /// </summary>
        public void ConfigureRemotePath(string remotePath)
        {
            this.remotePath = remotePath;
        }

        /// <summary>
        /// Keeps the credentials for Connect.
        /// </summary>
        public void Login(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Closing the session stops a transfer in progress.
        /// </summary>
        public void Cancel()
        {
            Close();
        }

        protected void Report(long progress, long size)
        {
            if (handler != null)
            {
                handler.Handle(new FTPEvent(progress, size));
            }
        }
    }
}
