/*
 * Runs the FTP interface over an SSH.NET SFTP session, which Connect opens in the configured
 * remote folder and Close drops. Progress comes from wrapping the local file in ProgressStream:
 * each read during an upload and each write during a download reports the file position against a
 * size taken before the transfer. Calls other than Connect, Close and RemoteRunning need an open
 * session.
 */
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
            string localPath = Path.Combine(filePath, filename);
            long size = new FileInfo(localPath).Length;
            // The local file is read through the wrapper, so every chunk SSH.NET takes reports how
            // far it got. The using closes the file even when the transfer throws.
            using (Stream local = new ProgressStream(localPath, FileMode.Open, FileAccess.Read, p => Report(p, size)))
            {
                client.UploadFile(local, filename);
            }
        }

        public void Download(String filePath, String fileName)
        {
            long size = client.GetAttributes(fileName).Size;
            // FileMode.Create makes the local file, or empties an existing one, before the bytes
            // arrive.
            using (Stream local = new ProgressStream(Path.Combine(filePath, fileName), FileMode.Create, FileAccess.Write, p => Report(p, size)))
            {
                client.DownloadFile(fileName, local);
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
            // The listing of "." is the folder Connect entered. The self and parent entries are
            // left out so only real subfolders come back.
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
    
        /// <summary>
        /// Local file that reports its position as SSH.NET reads or writes it, in order and on the
        /// transferring thread; SSH.NET's own progress callbacks run on pool threads and may arrive
        /// out of order.
        /// </summary>
        private class ProgressStream : FileStream
        {
            private readonly Action<long> report;

            public ProgressStream(string path, FileMode mode, FileAccess access, Action<long> report)
                : base(path, mode, access)
            {
                this.report = report;
            }

            /// <summary>
            /// Position is reported after each read, so a 10,000 byte file read in 4,096 byte
            /// chunks reports 4,096, 8,192 and 10,000. A read at end of file returns 0 and reports
            /// 10,000 again.
            /// </summary>
            public override int Read(byte[] array, int offset, int count)
            {
                int read = base.Read(array, offset, count);
                report(Position);
                return read;
            }

            public override void Write(byte[] array, int offset, int count)
            {
                base.Write(array, offset, count);
                report(Position);
            }
        }
    }
}
