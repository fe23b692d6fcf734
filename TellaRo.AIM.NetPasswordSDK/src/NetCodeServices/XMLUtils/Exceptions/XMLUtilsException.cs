using System;
using TellaRo.AIM.NetPasswordSDK.NetExceptionBase;

namespace TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils.Exceptions
{
	/// <summary>
	/// An XML document that could not be created, written or parsed.
	/// </summary>
	internal class XMLUtilsException : ExceptionBase
	{
		public XMLUtilsException(Exception innerException, string reason) : base(innerException, reason, -1, -1)
		{
		}
	}
}
