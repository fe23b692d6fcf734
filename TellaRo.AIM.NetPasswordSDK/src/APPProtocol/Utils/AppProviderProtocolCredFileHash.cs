using System;
using System.Text;
using System.IO;
using TellaRo.AIM.NetPasswordSDK.HashingUtils;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;


namespace TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils
{
	/// <summary>
	/// Summary description for AppProviderProtocolCredFileHash.
	/// </summary>
	internal class AppProviderProtocolCredFileHash
	{
		/// <summary>
		/// Not used in this class.
		/// </summary>
		private static int MAX_LINE_LENGTH = 1024;

		public AppProviderProtocolCredFileHash()
		{
		}

		/**
		 * Calculates the hash of the given file.<br>
		 *
		 * parameters:
		 * @param fileToHash - a string holding the path to the file<br>
		 * @param returned value: a hashed string of the file's content<br>
		 * This function opens a file, calculates it's hashed value, and returns the hashed string.<br>
		 * If the file does not exist, or if some error has occured - an exception is thrown.
		 **/
		public static String hashTextCredFileContent(String stFileToHash) 
		{
			string textContent = "";
			StringBuilder builder = null;
			String retHash = "";
			
			System.IO.StreamReader reader;
			
			/* Open the file. */
			/* may throw IOException */
			if (File.Exists(stFileToHash) !=true)
			{
				throw new APPProtocolExceptionBase("STATIC",String.Format("PDKCU001E Error opening credential file: [{0}] ",stFileToHash),-1,-1);
			}

			try
			{
				// FileShare.ReadWrite lets the file be read while another process still has it
				// open for writing.
				FileStream fs = new FileStream(stFileToHash, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				reader = new StreamReader(fs);
				textContent = reader.ReadToEnd();

				
			}
			catch(IOException ioe)
			{
				throw new APPProtocolExceptionBase(ioe,String.Format("PDKCU002E Error reading credential file: [{0}]", stFileToHash),-1,-1);

			}
			builder = new StringBuilder(textContent);
			// Removing carriage returns makes CRLF and LF copies of the same file hash the same,
			// e.g. "a\r\nb" and "a\nb".
			builder.Replace("\r","");

			try
			{
				// Only a read that succeeded gets this far, so the reader is assigned here.
				reader.Close();
			}
			catch(IOException ioe)
			{
				throw new APPProtocolExceptionBase(ioe,String.Format("PDKCU003E Error closing credential file: [{0}] ", stFileToHash),-1,-1);
			}	
			
			/* Create the hash and return to caller. */
			try
			{
				retHash=HashingUtiles.HashString(builder.ToString());
				
			}
			catch(TellaRo.AIM.NetPasswordSDK.NetExceptionBase.ExceptionBase c)
			{
				throw new APPHashCredFileException(c,String.Format("PDKCU004E Failed to hash file  [{0}] ",stFileToHash),-1,-1);
			}
								
			return retHash;
		}
	}
}
