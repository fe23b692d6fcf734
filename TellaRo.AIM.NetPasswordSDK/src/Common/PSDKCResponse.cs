/*
 * Exposes a provider's password reply to the request layer: attribute lookups and the property
 * table come from the protocol response, and protocol exceptions come back as PSDKCException with
 * the same reason and codes.
 */
using System;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;

namespace TellaRo.AIM.NetPasswordSDK.Common
{
	/// <summary>
	/// The provider's password reply.
	/// </summary>
	internal class PSDKCResponse
	{
		private APPPasswordResponse m_ProtocolResponse;

		/// <summary>
		/// Created in RunRequest from the reply's single password element.
		/// </summary>
		internal PSDKCResponse(APPPasswordResponse protocolResponse)
		{
			m_ProtocolResponse = protocolResponse;
		}

		/// <summary>
		/// "Password", or "PassProps.Name" for a password property.
		/// </summary>
		public ArrayList GetAttribute(string attrName)
		{
			try
			{
				return m_ProtocolResponse.GetAttribute(attrName);
			}
			catch (APPProtocolExceptionBase e)
			{
				throw new PSDKCException(e, e.Reason, e.Code, e.CodeEx);
			}
		}

		public Hashtable PasswordProperties
		{
			get { return m_ProtocolResponse.PasswordProperties; }
		}
	}
}
