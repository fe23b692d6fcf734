/*
 * Runs the FTP interface through a FluentFTP session that Connect opens in the configured remote
 * folder and Close throws away. Transfer and listing calls use that session, so they need Connect
 * first and throw NullReferenceException once Close or Cancel has run. Uploads and downloads pass
 * the bytes moved and the file size to Report.
 */
using System;
using System.IO;
using System.Linq;
using FluentFTP;

namespace torsatra.Common.Util
{
    /// <summary>
    /// FTP transport over FluentFTP; the server is the "ftp" entry of the transportation
    /// configuration.
    /// </summary>
    public class FTPClient : TransportationClient, FTP
    {
        /// <summary>
        /// Null until Connect and again after Close; RemoteRunning relies on that.
        /// </summary>
        private FtpClient client;

        public FTPClient() : base("ftp")
        {
        }

        public override void Connect()
        {
            client = new FtpClient(host, username, password, port);
            client.Connect();
            client.SetWorkingDirectory(remotePath);
        }

        public override void Close()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        public void Upload(String filePath, String filename)
        {
            string localPath = Path.Combine(filePath, filename);
            // The size is taken from the local file before sending, so each progress event can be
            // set against it.
            long size = new FileInfo(localPath).Length;
            // An existing remote file of that name is replaced, no remote folder is created and
            // nothing is verified after the transfer.
            client.UploadFile(localPath, filename, FtpRemoteExists.Overwrite, false, FtpVerify.None,
                p => Report(p.TransferredBytes, size));
        }

        public void Download(String filePath, String fileName)
        {
            // The size is asked from the server first, since the progress callback only gives the
            // bytes moved so far.
            long size = client.GetFileSize(fileName);
            client.DownloadFile(Path.Combine(filePath, fileName), fileName, FtpLocalExists.Overwrite, FtpVerify.None,
                p => Report(p.TransferredBytes, size));
        }

        public void Delete(String fileName)
        {
            client.DeleteFile(fileName);
        }

        public Int64 GetFileSize(String filename)
        {
            return client.GetFileSize(filename);
        }

        public void Rename(String currentFilename, String newFilename)
        {
            client.Rename(currentFilename, newFilename);
        }

        public String[] GetFolders()
        {
            return client.GetListing().Where(i => i.Type == FtpObjectType.Directory).Select(i => i.Name).ToArray();
        }

        public String[] GetFilesDetails()
        {
            return client.GetListing().Where(i => i.Type == FtpObjectType.File).Select(i => i.ToString()).ToArray();
        }

        public String[] GetFiles()
        {
            return client.GetListing().Where(i => i.Type == FtpObjectType.File).Select(i => i.Name).ToArray();
        }

        public bool RemoteRunning()
        {
            return client != null && client.IsConnected;
        }
    }
}
