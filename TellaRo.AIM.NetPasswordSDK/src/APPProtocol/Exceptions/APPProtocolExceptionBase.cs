using System;
using TellaRo.AIM.NetPasswordSDK.NetExceptionBase;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions
{
	/// <summary>
	/// Base of the protocol-layer exceptions: building, reading or parsing a provider message.
	/// </summary>
	internal class APPProtocolExceptionBase : ExceptionBase
	{
		public APPProtocolExceptionBase(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}

		public APPProtocolExceptionBase(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// A message whose XML lacks an expected key or holds a bad value.
	/// </summary>
	internal class APPProtocolInvalidXMLException : APPProtocolExceptionBase
	{
		public APPProtocolInvalidXMLException(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// A message element of an unknown type.
	/// </summary>
	internal class APPProtocolInvalidRequestTypeException : APPProtocolExceptionBase
	{
		public APPProtocolInvalidRequestTypeException(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// An attribute name the message element does not have.
	/// </summary>
	internal class APPProtocolInvalidAttributeNameException : APPProtocolExceptionBase
	{
		public APPProtocolInvalidAttributeNameException(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// An attribute value that does not parse.
	/// </summary>
	internal class APPProtocolInvalidAttributeValueException : APPProtocolExceptionBase
	{
		public APPProtocolInvalidAttributeValueException(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// An application descriptor that was never set.
	/// </summary>
	internal class APPDescriptorNotExistsException : APPProtocolExceptionBase
	{
		public APPDescriptorNotExistsException(string source, string reason, int code, int codeEx) : base(source, reason, code, codeEx)
		{
		}
	}

	/// <summary>
	/// The credential file could not be hashed.
	/// </summary>
	internal class APPHashCredFileException : APPProtocolExceptionBase
	{
		public APPHashCredFileException(Exception innerException, string reason, int code, int codeEx) : base(innerException, reason, code, codeEx)
		{
		}
	}
}
