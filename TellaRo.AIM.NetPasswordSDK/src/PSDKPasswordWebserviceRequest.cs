/*
 * Builds a password request of the web-service kind: the constructor runs the base constructor,
 * checks that the calling assembly has the same public key token as this assembly, and then swaps
 * the base request for one created under the "PasswordWebservice" name. Each Remote* property
 * reads or writes one key in the descriptor table of the protocol request. It reaches that table
 * through GetInternalRequest, so every get or set also rebuilds the query string and flushes
 * RequiredProperties. Getters return "" when their key is absent or a PSDKException occurs, and
 * setters replace any earlier value for their key.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Reflection;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.Common;

namespace TellaRo.AIM.NetPasswordSDK
{
	/// <summary>
	/// A class that contains attributes identifying the password you want to retrieve. 
	/// <br></br>
	/// Usage instructions.
	/// </summary>
	public class PSDKPasswordWebserviceRequest : PSDKPasswordRequest
	{
		public const string PSDK_PASSWORD_WEBSERVICE_REQUEST	    = "PasswordWebservice";

		private System.Collections.Hashtable 	RemoteApplicationDescriptors;
		
		/// <summary> 
		/// Constructor - initialize this class with default values
		/// <br></br>
		/// </summary>
		public PSDKPasswordWebserviceRequest() : base()
		{						
			try
			{				
				// Both tokens are turned into hyphen-separated hex strings by
				// BitConverter.ToString, so the check is a plain string comparison between this
				// assembly's token and the token of the assembly whose code called this
				// constructor.
				byte[] key = typeof(PSDKPasswordWebserviceRequest).Assembly.GetName().GetPublicKeyToken();
				string key2 = BitConverter.ToString(key);
				string key3 = BitConverter.ToString(Assembly.GetCallingAssembly().GetName().GetPublicKeyToken());
				if(key2 != key3)
				{
					// A token mismatch stops construction with an NPSDK002E PSDKException that
					// names the caller, before the request is replaced.
					throw new PSDKException(ToString(), string.Format("NPSDK002E The calling assembly [{0}] is unauthorized", Assembly.GetCallingAssembly().GetName()));			
				}
				
				// This replaces the "Password" request that the base constructor created, and the
				// query-property table and required-property list set up there are kept.
				Request = PSDKCRequest.CreateRequest(PSDK_PASSWORD_WEBSERVICE_REQUEST);
			}
			catch(PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}

		///<summary>Get or set the application name requesting the password.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Application name.
		///	</summary>
        public string RemoteAppID
        {
			get
			{
				string appID = "";
				// GetInternalRequest runs BuildQuery and BuildRequiredProperties before returning,
				// so even a read changes state. For example, after Safe="S1" and Object="O1", the
				// first read writes a Query such as "Safe=S1;Object=O1" (in Hashtable order) and
				// moves any required properties to "RequiredProps".
				try
				{
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("AppID"))
						appID = ((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors["AppID"].ToString();
					
				}
				catch(PSDKException e)
				{
			       // A PSDKCException raised while building the request reaches this catch already
			       // wrapped as PSDKException by GetInternalRequest, so a failed build reads as an
			       // empty AppID.
			       appID = "";
				}
				return appID;
			}
			set
			{				
				try
				{
					// Removing the key first lets a second assignment replace the value, because
					// Add on an existing key fails. Each of these calls also rebuilds the request.
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("AppID"))
						((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Remove("AppID");	
					
					((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Add("AppID", value);
				}
				catch(PSDKCException e)
				{
					// Rethrows as PSDKException, keeping the same reason.
					throw new PSDKException(e, e.Reason);
				}
			}
		}

		///<summary>Get or set the IP address of the remote application.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - TheIP address.
		///	</summary>
        public string RemoteIPAddress
        {
            get
            {
				string remoteIPAddr = "";
				try
				{
					// This follows the same pattern as RemoteAppID, using the key "ipauth".
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("ipauth"))
						remoteIPAddr = ((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors["ipauth"].ToString();
				
				}
				catch(PSDKException e)
				{
					remoteIPAddr = "";
				}
				return remoteIPAddr;
			}
			set
			{
				try
				{
					// Removes before adding so the "ipauth" value is replaced.
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("ipauth"))
						((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Remove("ipauth");	
					
					((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Add("ipauth", value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}

		///<summary>Get or set the OS name of the remote application.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - The OS name.
		///	</summary>
        public string RemoteOSUser
        {
            get
            {
                string remoteOSUser = "";
				try
				{
					// Same read pattern, using the key "osuserauth".
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("osuserauth"))
						remoteOSUser = ((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors["osuserauth"].ToString();
				
				}
				catch(PSDKException e)
				{
					remoteOSUser = "";
				}
				return remoteOSUser;
			}
			set
			{
				try
				{
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("osuserauth"))
						((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Remove("osuserauth");	
					
					((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Add("osuserauth", value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}

		///<summary>Get or set the certificate serial number of the remote application.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - The certificate serial number.
		///	</summary>
        public string RemoteCertificateSerialNumber
        {
            get
            {
                string remoteCertificateSerialNumber = "";
				try
				{
					// Same read pattern, using the key "certificatesnauth".
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("certificatesnauth"))
						remoteCertificateSerialNumber = ((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors["certificatesnauth"].ToString();
					
				}
				catch(PSDKException e)
				{
			 	    remoteCertificateSerialNumber = "";
				}
				return remoteCertificateSerialNumber;
			}
			set
			{
				try
				{
					// Removes before adding so the certificate value is replaced.
					if(((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("certificatesnauth"))
						((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Remove("certificatesnauth");	
					
					((APPPasswordWebserviceRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Add("certificatesnauth", value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}
	}
}
