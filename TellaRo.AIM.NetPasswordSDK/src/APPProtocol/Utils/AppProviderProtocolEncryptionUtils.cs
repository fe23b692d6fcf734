using System;
using System.Text;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils
{
	/// <summary>
	/// Wraps the Elements block of a message. The block is carried as base64 of its UTF-8 text;
	/// no cipher is applied, so the salt is not used.
	/// </summary>
	internal class AppProviderProtocolEncryptionUtils
	{
		public static string EncryptMessage(string message, string stRandomSalt)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(message));
		}

		public static string DecryptMessage(string message, string stRandomSalt)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(message));
			}
			catch (FormatException fe)
			{
				throw new APPProtocolExceptionBase(fe, "PDKPR005E The message elements are not valid base64", -1, -1);
			}
		}
	}
}
