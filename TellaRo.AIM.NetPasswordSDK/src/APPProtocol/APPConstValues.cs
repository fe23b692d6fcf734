using System;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Enumerated values that travel by name in the protocol.
	/// </summary>
	internal class APPConstValues
	{
		/// <summary>
		/// What triggered a password request, sent as GetPwdTrigger.
		/// </summary>
		public enum GetPwdTrigger
		{
			Application
		}
	}
}
