using System;
using System.IO;
using System.Linq;
using Renci.SshNet;

namespace torsatra.Common.Util
{
    /// <summary>
    /// SFTP transport over SSH.NET; the server is the "sftp" entry of the transportation
    /// configuration.
    /// </summary>
    public class SFTPClient : TransportationClient, FTP
    {
        private SftpClient client;

        public SFTPClient() : base("sftp")
        {
        }

        public override void Connect()
        {
            client = new SftpClient(host, port, username, password);
            client.Connect();
            client.ChangeDirectory(remotePath);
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
            using (FileStream local = File.OpenRead(Path.Combine(filePath, filename)))
            using (Stream remote = client.Create(filename))
            {
                Copy(local, remote, local.Length);
            }
        }

        public void Download(String filePath, String fileName)
        {
            using (Stream remote = client.OpenRead(fileName))
            using (FileStream local = File.Create(Path.Combine(filePath, fileName)))
            {
                Copy(remote, local, remote.Length);
            }
        }

        /// <summary>
        /// Copies through streams rather than SSH.NET's UploadFile/DownloadFile, whose progress
        /// callbacks run on pool threads and may arrive out of order.
        /// </summary>
        private void Copy(Stream from, Stream to, long size)
        {
            byte[] buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                done += read;
                Report(done, size);
            }
        }

        public void Delete(String fileName)
        {
            client.DeleteFile(fileName);
        }

        public Int64 GetFileSize(String filename)
        {
            return client.GetAttributes(filename).Size;
        }

        public void Rename(String currentFilename, String newFilename)
        {
            client.RenameFile(currentFilename, newFilename);
        }

        public String[] GetFolders()
        {
            return client.ListDirectory(".").Where(f => f.IsDirectory && f.Name != "." && f.Name != "..")
                .Select(f => f.Name).ToArray();
        }

        public String[] GetFilesDetails()
        {
            return client.ListDirectory(".").Where(f => f.IsRegularFile).Select(f => f.ToString()).ToArray();
        }

        public String[] GetFiles()
        {
            return client.ListDirectory(".").Where(f => f.IsRegularFile).Select(f => f.Name).ToArray();
        }

        public bool RemoteRunning()
        {
            return client != null && client.IsConnected;
        }
    }
}
