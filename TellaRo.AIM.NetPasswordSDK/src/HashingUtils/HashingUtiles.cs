using System;
using System.Security.Cryptography;
using System.Text;

namespace TellaRo.AIM.NetPasswordSDK.HashingUtils
{
	/// <summary>
	/// class HashingUtiles.
	/// </summary>
	internal class HashingUtiles
	{
		/// <summary>
		/// SHA-256 of the UTF-8 text, as lower-case hex.
		/// </summary>
		public static string HashString(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
				return BitConverter.ToString(hash).Replace("-", "").ToLower();
			}
		}
	}
}
