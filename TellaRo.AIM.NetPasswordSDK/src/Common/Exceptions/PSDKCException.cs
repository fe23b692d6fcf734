using System;
using TellaRo.AIM.NetPasswordSDK.NetExceptionBase;

namespace TellaRo.AIM.NetPasswordSDK.Common.Exceptions
{
	/// <summary>
	/// Failure in the request layer: a bad attribute, the connection, or an error reply of the
	/// provider (Code is then the provider's error code).
	/// </summary>
	internal class PSDKCException : ExceptionBase
	{
		public PSDKCException(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}

		public PSDKCException(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// Error reply REQUEST_FAILED_ON_PASSWORD_CHANGE of the provider.
	/// </summary>
	internal class PSDKCRequestFailedOnPasswordChange : PSDKCException
	{
		public PSDKCRequestFailedOnPasswordChange(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// A connection parameter (port, timeout) given a value it cannot take.
	/// </summary>
	internal class PSDKCConnectionKeyValIsInvalid : PSDKCException
	{
		public PSDKCConnectionKeyValIsInvalid(string source, string reason) : base(source, reason, -1, -1)
		{
		}
	}
}
