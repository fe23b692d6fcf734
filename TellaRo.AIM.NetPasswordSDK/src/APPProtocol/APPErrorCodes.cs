namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Summary description for APPErrorCodes.
	/// </summary>
	internal class APPErrorCodes
	{
		/// <summary>
		/// Error code reported when a request fails because the password is being changed.
		/// </summary>
		public  const int REQUEST_FAILED_ON_PASSWORD_CHANGE = 282;

		/// <summary>
		/// APPErrorCodes constructor
		/// </summary>
		public APPErrorCodes()
		{
			
		}		
	}
}
