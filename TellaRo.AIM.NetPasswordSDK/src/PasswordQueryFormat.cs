using System;

namespace TellaRo.AIM.NetPasswordSDK
{
	/// <summary>
	/// How the provider compares the query values with the password object's properties. Sent as
	/// the number in QueryFormat.
	/// </summary>
	public enum PasswordQueryFormat
	{
		Exact = 1,
		Regexp = 2
	}
}
