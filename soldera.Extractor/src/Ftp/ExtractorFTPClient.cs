/*
 * Presents an FTP client that forwards every operation to the FTP instance passed to its
 * constructor, except LoadConfiguration, which does nothing.
 */
using System;
using torsatra.Common.Util;

namespace soldera.Extractor.Ftp
{
	class ExtractorFTPClient : FTP
	{
		FTP ftp;

		/// <summary>
		/// The wrapped instance receives the remote path SMS during construction, so passing null
		/// throws at once.
		/// </summary>
		public ExtractorFTPClient(FTP ftp)
		{
			this.ftp = ftp;
			this.ConfigureRemotePath("SMS");
		}

		public bool Test()
		{
			return ftp.Test();
		}

		public bool TestWithMessage(out string message)
		{
			return ftp.TestWithMessage(out message);
		}

		public void SetHandler(FTPEventHandler handler)
		{
			ftp.SetHandler(handler);
		}

		public FTPEventHandler GetHandler()
		{
			return ftp.GetHandler();
		}

		public void ConfigureRemotePath(string remotePath)
		{
			ftp.ConfigureRemotePath(remotePath);
		}

		public void Login(string username, string password)
		{
			ftp.Login(username, password);
		}

		/// <summary>
		/// The path is ignored, so any configuration must already be set on the wrapped instance.
		/// </summary>
		public void LoadConfiguration(string filePath)
		{
			//NOP
		}

		public void Upload(String filePath, String filename)
		{
			ftp.Upload(filePath, filename);
		}

		public void Download(String filePath, String fileName)
		{
			ftp.Download(filePath, fileName);
		}

		public void Delete(String fileName)
		{
			ftp.Delete(fileName);
		}
		public Int64 GetFileSize(String filename)
		{
			return ftp.GetFileSize(filename);
		}
		public void Rename(String currentFilename, String newFilename)
		{
			ftp.Rename(currentFilename, newFilename);
		}

		public String[] GetFolders()
		{
			return ftp.GetFolders();
		}

		public String[] GetFilesDetails()
		{
			return ftp.GetFilesDetails();
		}

		public String[] GetFiles()
		{
			return ftp.GetFiles();
		}

		/// <summary>
		/// Connect, Close and Cancel act on the wrapped connection. These methods keep no
		/// connection state of their own.
		/// </summary>
		public void Connect()
		{
			ftp.Connect();
		}

		public void Close()
		{
			ftp.Close();
		}

		public void Cancel()
		{
			ftp.Cancel();
		}

		public bool RemoteRunning()
		{
			return ftp.RemoteRunning();
		}
	}
}
