using System;
using TellaRo.AIM.NetPasswordSDK.NetExceptionBase;

namespace TellaRo.AIM.NetPasswordSDK.Exceptions
{
	/// <summary>
	/// The exception the public SDK classes throw; Reason tells what failed.
	/// </summary>
	public class PSDKException : ExceptionBase
	{
		public PSDKException(string source, string reason) : base(source, reason, -1, -1)
		{
		}

		public PSDKException(Exception innerException, string reason) : base(innerException, reason, -1, -1)
		{
		}

		protected PSDKException(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// The provider refused the request because the password is being changed and the request
	/// set FailRequestOnPasswordChange; keeps the provider's code.
	/// </summary>
	public class PSDKRequestFailedOnPasswordChange : PSDKException
	{
		public PSDKRequestFailedOnPasswordChange(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}
}
