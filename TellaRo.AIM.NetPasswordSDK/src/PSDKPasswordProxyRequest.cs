using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Text;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.Common;

namespace TellaRo.AIM.NetPasswordSDK
{
	/// <summary>
	/// A class that contains attributes identifying the password you want to retrieve. Passwords are retrieved from Provider using a combination of a safe name, device type, username and device address that uniquely identifies a password.
	/// <br></br>
	/// Usage instructions are also included below.
	/// </summary>
	public class PSDKPasswordProxyRequest : PSDKPasswordRequest
	{
		public const string PSDK_PASSWORD_PROXY_REQUEST = "PasswordProxy";
	
		private System.Collections.Hashtable RemoteApplicationDescriptors;
		/// <summary>
		/// Returns an empty string when the descriptor is absent or the read fails with
		/// PSDKException.
		/// </summary>
		private string RemoteApplicationDescriptorsGetter(string descriptor)
		{
			//When calling a get on a tellaropasswordsdk.passwordproxyrequests object
			//without defining the setters the value should be blank and not throw an
			//exception.
			string mDescriptor = "";
			try
			{
				// GetInternalRequest rebuilds the query and required properties on each call, so
				// even a read has that side effect.
				if(((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey(descriptor))
				{
					mDescriptor = ((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors[descriptor].ToString();
				}

			}
			catch(PSDKException psdke)
			{
				mDescriptor = "";
			}
			
			return mDescriptor;
		}
		
		/// <summary>
		/// The existing key is removed first because Hashtable.Add throws on a duplicate key.
		/// </summary>
		private void RemoteApplicationDescriptorsSetter(string descriptor, string val)
		{
			try
			{
				//There seems to be a unresolved issue with the way AddProperty
				//works in SetAttribute (AddProperty does not get called). 
				//Calling Add twice will cause an exception.  Getting around this issue
				//by removing the property and then re-adding it.
				if(((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey(descriptor))
				{
					((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Remove(descriptor);
				}

				((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.Add(descriptor, val);
			}
			catch(PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}
		
		/// <summary> 
		/// Constructor - initialize this class with default values
		/// <br></br>
		/// </summary>
		public PSDKPasswordProxyRequest() : base()
		{						
			try
			{				
				// Compares the public key tokens of this assembly and the calling assembly. A
				// caller signed with a different key gets NPSDK002E. A null token on either side
				// makes BitConverter throw.
				byte[] key = typeof(PSDKPasswordProxyRequest).Assembly.GetName().GetPublicKeyToken();
				string key2 = BitConverter.ToString(key);
				string key3 = BitConverter.ToString(Assembly.GetCallingAssembly().GetName().GetPublicKeyToken());
				
				if(key2 != key3)
				{
					throw new PSDKException(ToString(), string.Format("NPSDK002E The calling assembly [{0}] is unauthorized", Assembly.GetCallingAssembly().GetName()));			
				}
				
				// Replaces the plain password request that the base constructor created with a
				// proxy request.
				Request = PSDKCRequest.CreateRequest(PSDK_PASSWORD_PROXY_REQUEST);
			}
			catch(PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}

			// Recreates the query and required-property collections, so nothing set during base
			// construction carries over.
			QueryProperties	= new System.Collections.Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
			m_RequiredProperties			= new System.Collections.ArrayList();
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
				try
				{
					// The stored AppID is returned when it has been set.
					if(((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors.ContainsKey("AppID"))
						return ((APPPasswordProxyRequest)GetInternalRequest().ProtocolRequest).RemoteApplicationDescriptors["AppID"].ToString();
				}
				catch(PSDKException e)
				{
				
				}
				//Asm.Name.ToString() can not be used in .NET 1.1 as it causes a stack overflow exception.
				byte[] tokenKey = typeof(PSDKPasswordProxyRequest).Assembly.GetName().GetPublicKeyToken();
				byte[] tokenCall = System.Reflection.Assembly.GetCallingAssembly().GetName().GetPublicKeyToken();
				// When no AppID has been set, returns this assembly's public key token bytes read
				// as ASCII and lowercased.
				string asmName = Encoding.ASCII.GetString(tokenKey).ToLower();
				
				return asmName;
			}
			set
			{				
				RemoteApplicationDescriptorsSetter("AppID", value);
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
				return RemoteApplicationDescriptorsGetter("ipauth");
			}
			set
			{
				RemoteApplicationDescriptorsSetter("ipauth", value);				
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
                return RemoteApplicationDescriptorsGetter("osuserauth");
			}
			set
			{
				RemoteApplicationDescriptorsSetter("osuserauth", value);
			}
		}

		///<summary>Get or set the path to the remote application.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Address path to the remote application.
		///	</summary>
        public string RemotePath
        {
            get
            {
                return RemoteApplicationDescriptorsGetter("pathauth");
			}
			set
			{
				RemoteApplicationDescriptorsSetter("pathauth", value);
			}
		}

		///<summary>Get or set the host name of the remote application.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - The host name.
		///	</summary>
        public string RemoteHostname
        {
            get
            {
                return RemoteApplicationDescriptorsGetter("hostnameauth");
			}
			set
			{
				RemoteApplicationDescriptorsSetter("hostnameauth", value);
			}
		}

		///<summary>Get or set an arbitrary string that appears in the Vault Audit record.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - arbitrary string.
		///	</summary>
		public string GetPwdTrigger
		{
			get
			{
				string trigger = "";
				try
				{
					// Takes the first value of the attribute list; a missing attribute throws
					// PSDKException and yields an empty string.
					trigger = GetAttribute("GetPwdTrigger")[0].ToString();
				}
				catch (PSDKException e)
				{
					trigger = "";
				}
                return trigger;
			}
			set
			{
                Request.SetAttribute("GetPwdTrigger", value);
            }
        }
	}
}
