using torsatra.Common.Util;
using soldera.Normalize.Encryption;
using System;

namespace soldera.Extractor.Ftp
{
    /// <summary>
    /// Implements FTP by forwarding each call to the wrapped instance. FTP is an interface, so the
    /// new modifiers hide nothing and a call made through an FTP-typed reference reaches these
    /// methods and so the wrapped client.
    /// </summary>
    class ResultsFTPClient : FTP
    {
        FTP ftp;

        public ResultsFTPClient(FTP ftp)
        {
            this.ftp = ftp;
            // This call resolves to this class's method, so "Result" is set on the wrapped client. A
            // null ftp throws here.
            this.ConfigureRemotePath("Result");
        }

        public new bool Test()
        {
            return ftp.Test();
        }

        public new bool TestWithMessage(out string message)
        {
            return ftp.TestWithMessage(out message);             
        }

        public new void SetHandler(FTPEventHandler handler)
        {
            ftp.SetHandler(handler);
        }

        public new FTPEventHandler GetHandler()
        {
            return ftp.GetHandler();
        }

        public new void ConfigureRemotePath(string remotePath)
        {
            ftp.ConfigureRemotePath(remotePath);
        }

        public new void Login(string username, string password)
        {
            ftp.Login(username, password);
        }

        /// <summary>
        /// No configuration is loaded or forwarded to the wrapped client.
        /// </summary>
        public new void LoadConfiguration(string filePath)
        {
        }

        public new void Upload(string filePath, string filename)
        {
            ftp.Upload(filePath, filename);
        }

        public new void Download(string filePath, String fileName)
        {
            ftp.Download(filePath, fileName);
        }

        public new void Delete(string fileName)
        {
            ftp.Delete(fileName);
        }

        public new long GetFileSize(string filename)
        {
            return ftp.GetFileSize(filename);
        }

        public new void Rename(string currentFilename, string newFilename)
        {
            ftp.Rename(currentFilename, newFilename);
        }

        public new string[] GetFolders()
        {
            return ftp.GetFolders();
        }

        public new string[] GetFilesDetails()
        {
            return ftp.GetFilesDetails();
        }

        public new string[] GetFiles()
        {
            return ftp.GetFiles();
        }

        public new void Connect()
        {
            ftp.Connect();
        }

        public new void Close()
        {
            ftp.Close();
        }
        
        public new void Cancel()
        {
            ftp.Cancel();
        }

        public new bool RemoteRunning()
        {
            return ftp.RemoteRunning();
        }
    }
}
