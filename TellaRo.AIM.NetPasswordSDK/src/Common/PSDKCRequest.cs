/*
 * Wraps one protocol request, picked by a type name, together with the host, port and timeout used
 * to reach the provider. Attribute reads and writes are passed to the protocol request, and
 * protocol exceptions come back as PSDKCException with the same reason and codes, the original
 * kept as inner exception. Port and timeout are set from strings and checked before being stored;
 * the host keeps its default unless changed through the object GetConnectionParams returns.
 */
using System;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;

namespace TellaRo.AIM.NetPasswordSDK.Common
{
	/// <summary>
	/// A request to the provider: the protocol element it sends, and where and how long to connect.
	/// </summary>
	internal class PSDKCRequest
	{
		/// <summary>
		/// Where the provider listens, and how long to wait for it in seconds.
		/// </summary>
		internal class ConnectionParams
		{
			public const string DEFAULT_HOST = "127.0.0.1";
			public const int DEFAULT_PORT_NUM = 18900;
			/// <summary>
			/// In seconds; the request runner multiplies it by 1000, so 30 becomes a 30000 ms
			/// limit.
			/// </summary>
			public const int DEFAULT_TIMEOUT = 30;

			public string ConnectionHost { get; set; } = DEFAULT_HOST;
			public int ConnectionPort { get; set; } = DEFAULT_PORT_NUM;
			public int ConnectionTimeout { get; set; } = DEFAULT_TIMEOUT;
		}

		private APPRequestBase m_ProtocolRequest;
		/// <summary>
		/// Each request owns one ConnectionParams with the defaults. GetConnectionParams hands out
		/// this same object, so changes made through it apply to the request.
		/// </summary>
		private ConnectionParams m_ConnectionParams = new ConnectionParams();

		/// <summary>
		/// Private, so requests are made through CreateRequest.
		/// </summary>
		private PSDKCRequest(APPRequestBase protocolRequest)
		{
			m_ProtocolRequest = protocolRequest;
		}

		public APPRequestBase ProtocolRequest
		{
			get { return m_ProtocolRequest; }
		}

		/// <summary>
		/// "Password", "PasswordProxy" or "PasswordWebservice" give the matching protocol request.
		/// </summary>
		public static PSDKCRequest CreateRequest(string requestType)
		{
			// The compare ignores case, so "password" and "PASSWORD" both match. A null type
			// matches none of the names and reaches the exception below.
			if (String.Compare(requestType, "Password", true) == 0)
			{
				return new PSDKCRequest(new APPPasswordRequest());
			}
			if (String.Compare(requestType, "PasswordProxy", true) == 0)
			{
				return new PSDKCRequest(new APPPasswordProxyRequest());
			}
			if (String.Compare(requestType, "PasswordWebservice", true) == 0)
			{
				return new PSDKCRequest(new APPPasswordWebserviceRequest());
			}
			throw new PSDKCException("STATIC", String.Format("PSDKC001E Request type [{0}] is unknown", requestType), -1, -1);
		}

		public void SetAttribute(string attrName, string attrVal)
		{
			try
			{
				ProtocolRequest.SetAttribute(attrName, attrVal);
			}
			catch (APPProtocolExceptionBase e)
			{
				// Reason, Code and CodeEx are copied so callers of this layer see the protocol
				// layer's codes.
				throw new PSDKCException(e, e.Reason, e.Code, e.CodeEx);
			}
		}

		public ArrayList GetAttribute(string attrName)
		{
			try
			{
				return ProtocolRequest.GetAttribute(attrName);
			}
			catch (APPProtocolExceptionBase e)
			{
				throw new PSDKCException(e, e.Reason, e.Code, e.CodeEx);
			}
		}

		public ConnectionParams GetConnectionParams()
		{
			return m_ConnectionParams;
		}

		/// <summary>
		/// Takes 1 to 65535.
		/// </summary>
		public void SetConnectionPort(string port)
		{
			int value;
			// TryParse rejects null, empty and non-numeric text; "0" and "70000" fail the range
			// check, while "8080" is stored. On failure the stored port stays as it was.
			if (!Int32.TryParse(port, out value) || value < 1 || value > 65535)
			{
				throw new PSDKCConnectionKeyValIsInvalid(ToString(), String.Format("PSDKC002E The value [{0}] is invalid for the connection key [{1}]", port, "ConnectionPort"));
			}
			m_ConnectionParams.ConnectionPort = value;
		}

		/// <summary>
		/// Takes a positive number of seconds.
		/// </summary>
		public void SetConnectionTimeout(string timeout)
		{
			int value;
			// "0" and "-5" are rejected; no upper bound is checked here.
			if (!Int32.TryParse(timeout, out value) || value < 1)
			{
				throw new PSDKCConnectionKeyValIsInvalid(ToString(), String.Format("PSDKC002E The value [{0}] is invalid for the connection key [{1}]", timeout, "ConnectionTimeout"));
			}
			m_ConnectionParams.ConnectionTimeout = value;
		}
	}
}
