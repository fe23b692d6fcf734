/*
 * Carries out one request end to end. It adds the credential-file hash and the caller's stack
 * trace to the protocol request, wraps it in a message, sends it over TCP and turns the reply into
 * a PSDKCResponse or an exception. The request object is changed on the way, since the hash
 * attribute and stack trace are written into it before sending. Socket and I/O failures become
 * PSDKCException with host and port in the reason. A closed connection without a reply, or a reply
 * not holding exactly one password or error element, also throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;

namespace TellaRo.AIM.NetPasswordSDK.Common
{
	/// <summary>
	/// Runs requests against the provider.
	/// </summary>
	internal class PSDKCRequestsMgr
	{
		/// <summary>
		/// Sends the request's element in one APPMessage to the provider at the request's host and
		/// port, as one UTF-8 line of XML, and reads the one-line reply. A PasswordResponse is
		/// returned; an ErrorResponse is thrown with the provider's message and code.
		/// </summary>
		public static PSDKCResponse RunRequest(PSDKCRequest request)
		{
			APPRequestBase protocolRequest = request.ProtocolRequest;
			// The provider checks the credential file against this hash, unless DontSendHash
			// was set.
			string credFilePath = "";
			try
			{
				// A missing descriptor is swallowed and leaves the path empty, which skips the
				// hash step below.
				credFilePath = protocolRequest.getApplicationDescriptor(APPConsts.PASSWORD_REQUEST_APPLICATION_DESCRIPTORS_CRED_FILE_PATH);
			}
			catch (APPDescriptorNotExistsException)
			{
			}
			if (protocolRequest.SendHash && credFilePath.Length != 0)
			{
				// Set through PSDKCRequest, so a protocol error here surfaces as PSDKCException;
				// the name uses the "Elem.Attr" form joined with a dot.
				request.SetAttribute(APPConsts.PASSWORD_REQUEST_APPLICATION_DESCRIPTORS + "." + APPConsts.PASSWORD_REQUEST_APPLICATION_DESCRIPTORS_CRED_FILE_HASH, AppProviderProtocolCredFileHash.hashTextCredFileContent(credFilePath));
			}
			// Taken here, so frame 0 is RunRequest itself and every caller above it follows.
			protocolRequest.AppStackTrace = new StackTrace();

			APPMessage message = new APPMessage();
			message.MessageHeader = new APPHeader(PACurrentVersion.GetCurrentProtocolVersionNumber(), 0);
			message.addMessageElement(protocolRequest);
			string messageXml = message.WriteMessageToXMLStr("");

			PSDKCRequest.ConnectionParams connection = request.GetConnectionParams();
			string replyXml = null;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					// One limit bounds connecting, sending and receiving; for example, a timeout
					// of 30 gives 30000 ms each.
					int timeoutMs = connection.ConnectionTimeout * 1000;
					IAsyncResult connecting = client.BeginConnect(connection.ConnectionHost, connection.ConnectionPort, null, null);
					// BeginConnect with WaitOne bounds the connect wait. A timeout throws
					// SocketException so it goes through the same catch as other socket failures,
					// and leaving the using block disposes the client.
					if (!connecting.AsyncWaitHandle.WaitOne(timeoutMs))
					{
						throw new SocketException((int) SocketError.TimedOut);
					}
					client.EndConnect(connecting);
					client.SendTimeout = timeoutMs;
					client.ReceiveTimeout = timeoutMs;

					NetworkStream stream = client.GetStream();
					// UTF8Encoding(false) writes no byte-order mark ahead of the XML.
					StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
					// The newline ends the message, and the reply is likewise read as one line.
					writer.Write(messageXml + "\n");
					writer.Flush();
					// ReadLine returns null when the provider closes the stream before sending any
					// characters.
					replyXml = new StreamReader(stream, new UTF8Encoding(false)).ReadLine();
				}
			}
			catch (Exception e) when (e is IOException || e is SocketException)
			{
				// A receive timeout surfaces as IOException from the stream, so it is wrapped here
				// too.
				throw new PSDKCException(e, String.Format("PSDKC003E Failed to reach the provider at [{0}:{1}] [{2}]", connection.ConnectionHost, connection.ConnectionPort, e.Message), -1, -1);
			}
			if (replyXml == null)
			{
				throw new PSDKCException("PSDKCRequestsMgr", String.Format("PSDKC004E The provider at [{0}:{1}] closed the connection without a reply", connection.ConnectionHost, connection.ConnectionPort), -1, -1);
			}

			APPMessage reply = new APPMessage();
			reply.LoadMessageFromXMLStr(replyXml, "");
			// Any count other than one, including zero, leaves element null and ends at the last
			// throw.
			object element = reply.ElementsList.Count == 1 ? reply.ElementsList[0] : null;
			if (element is APPPasswordResponse passwordResponse)
			{
				return new PSDKCResponse(passwordResponse);
			}
			if (element is APPErrorResponse errorResponse)
			{
				if (errorResponse.ErrorCode == APPErrorCodes.REQUEST_FAILED_ON_PASSWORD_CHANGE)
				{
					// This code gets its own subclass so callers can catch a refusal during a
					// password change apart from other provider errors; both keep the provider's
					// code in Code.
					throw new PSDKCRequestFailedOnPasswordChange("PSDKCRequestsMgr", errorResponse.ErrorMessage, errorResponse.ErrorCode, -1);
				}
				throw new PSDKCException("PSDKCRequestsMgr", errorResponse.ErrorMessage, errorResponse.ErrorCode, -1);
			}
			throw new PSDKCException("PSDKCRequestsMgr", "PSDKC005E The provider did not reply with one password or error response", -1, -1);
		}
	}
}
