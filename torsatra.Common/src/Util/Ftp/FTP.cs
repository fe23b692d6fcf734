using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// File transfer to and from one folder of a server. Login only keeps the credentials;
    /// Connect opens the session with them.
    /// </summary>
    public interface FTP
    {
        bool Test();

        bool TestWithMessage(out string message);

        void SetHandler(FTPEventHandler handler);

        FTPEventHandler GetHandler();

        void ConfigureRemotePath(string remotePath);

        void Login(string username, string password);

        /// <summary>
        /// Sends the local file filePath\filename into the remote folder.
        /// </summary>
        void Upload(String filePath, String filename);

        /// <summary>
        /// Fetches fileName from the remote folder into the local folder filePath.
        /// </summary>
        void Download(String filePath, String fileName);

        void Delete(String fileName);

        Int64 GetFileSize(String filename);

        void Rename(String currentFilename, String newFilename);

        String[] GetFolders();

        String[] GetFilesDetails();

        String[] GetFiles();

        void Connect();

        void Close();

        void Cancel();

        bool RemoteRunning();
    }
}
