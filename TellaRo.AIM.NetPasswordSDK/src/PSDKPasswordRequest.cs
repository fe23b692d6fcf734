using System;
using System.Collections;
using System.Runtime.CompilerServices;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.Common;

namespace TellaRo.AIM.NetPasswordSDK
{
	//---------------------------CLASS SUMMARY-------------------------------
	//
	// PSDKPasswordRequest - Base class holding all the attributes to be sent
	// to provider in the password fetch request.
	//
	//-----------------------------------------------------------------------

	public class PSDKPasswordRequest
	{		
		/// <summary>
		/// Attribute names used both as query keys and as request attribute names.
		/// </summary>
		protected const string ATTRIBUTE_SAFE				= "Safe";
		protected const string ATTRIBUTE_FOLDER			    = "Folder";
		protected const string ATTRIBUTE_OBJECT				= "Object";
		protected const string ATTRIBUTE_USER_NAME			= "UserName";
		protected const string ATTRIBUTE_ADDRESS			= "Address";
		protected const string ATTRIBUTE_DATABASE			= "Database";
		protected const string ATTRIBUTE_QUERY				= "Query";
		protected const string ATTRIBUTE_POLICY_ID			= "PolicyId";

		public const string PSDK_PASSWORD_REQUEST			= "Password";

		internal PSDKCRequest m_Request;
        protected System.Collections.Hashtable m_QueryProperties;
        protected System.Collections.ArrayList m_RequiredProperties;
            
        internal PSDKCRequest Request
        {
            get
            {
                return m_Request;
            }
            set
            {
                m_Request = value;
            }
        }

        /// <summary>
        /// Case-insensitive keys hold safe, folder, object and related criteria until BuildQuery
        /// joins them.
        /// </summary>
        protected System.Collections.Hashtable QueryProperties
        {
            get
            {
                return m_QueryProperties;
            }
            set
            {
                m_QueryProperties = value;
            }
        }
        public System.Collections.ArrayList RequiredProperties
        {
            get
            {
                return m_RequiredProperties;
            }
        }

		/// <summary> 
		/// Constructor - initialize this class with default values
		/// <br></br>
		/// </summary>
		public PSDKPasswordRequest()
		{
			try
			{
				Request = PSDKCRequest.CreateRequest(PSDK_PASSWORD_REQUEST);
			}
			catch(PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}

			QueryProperties	= new System.Collections.Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
			m_RequiredProperties			= new System.Collections.ArrayList();
		}
		///<summary>Get or set the safe name where the password is stored.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Safe name.
		///	</summary>
		public string Safe
		{
			get
			{
				string safe = "";
				if( QueryProperties[ATTRIBUTE_SAFE] != null ) 
                {
					safe = QueryProperties[ATTRIBUTE_SAFE].ToString();
				}
                return safe;
			}
			set
			{
				try
				{
					// Setting any criterion clears the raw Query, so BuildQuery rebuilds it from
					// the criteria. An explicit Query set later takes precedence.
					Request.SetAttribute(ATTRIBUTE_QUERY, "");
					AddQueryProperty(ATTRIBUTE_SAFE, value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}

        ///<summary>Get or set the folder name where the password is stored.
        /// <br></br>
        /// Property Value:
        /// <br></br>
        /// string - Folder name.
        ///	</summary>
        public string Folder
        {
            get
            {
                string folder = "";
                if( QueryProperties[ATTRIBUTE_FOLDER] != null ) 
                {
                    folder = QueryProperties[ATTRIBUTE_FOLDER].ToString();
                }
                return folder;
            }
            set
            {
                try
                {
                    Request.SetAttribute(ATTRIBUTE_QUERY, "");
                    AddQueryProperty(ATTRIBUTE_FOLDER, value);
                }
                catch(PSDKCException e)
                {
                    throw new PSDKException(e, e.Reason);
                }
            }
        }
        ///<summary>Get or set the name of the object holding the password.
        /// <br></br>
        /// Property Value:
        /// <br></br>
        /// string - Object name.
        ///	</summary>
        public string Object
        {
            get
            {
                string obj = "";
                if( QueryProperties[ATTRIBUTE_OBJECT] != null ) 
                {
                    obj = QueryProperties[ATTRIBUTE_OBJECT].ToString();
                }
                return obj;
            }
            set
            {
                try
                {
                    Request.SetAttribute(ATTRIBUTE_QUERY, "");
                    AddQueryProperty(ATTRIBUTE_OBJECT, value);
                }
                catch(PSDKCException e)
                {
                    throw new PSDKException(e, e.Reason);
                }
            }
        }

		///<summary>Get or set the query format.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// PasswordQueryFormat - password query.
		///	</summary>
		public PasswordQueryFormat QueryFormat
		{
			get
			{
				string queryFormat = "";
				try
				{
					queryFormat = GetAttribute("QueryFormat")[0].ToString();
				}
				catch (PSDKException e)
				{
					queryFormat = "";
				}
				// If the attribute is missing, the empty string makes Enum.Parse throw
				// ArgumentException.
				return  (PasswordQueryFormat)Enum.Parse(typeof(PasswordQueryFormat), queryFormat);
			}
			set
			{
				int queryFormat = (int) value;
				// Stored as the enum's integer value in text form, for example "1".
				Request.SetAttribute("QueryFormat", queryFormat.ToString());
			}
		}

		///<summary>Get or set the password query.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - password query.
		///	</summary>
        public string Query
        {
			get
			{
				string query = "";
				try
				{
					query = GetAttribute(ATTRIBUTE_QUERY)[0].ToString();
				}
				catch (PSDKException e)
				{
					query = "";
				}
                return query;
			}
            set
			{
				// A non-empty query here suppresses building the query from the criteria in
				// BuildQuery.
				Request.SetAttribute(ATTRIBUTE_QUERY, value);
			}
		}

		///<summary> Get or set the policy ID for the device.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - policy ID.
		///	</summary>
		public string PolicyID
		{
			get
			{
                string policy = "";
                if( QueryProperties[ATTRIBUTE_POLICY_ID] != null ) 
                {
					policy = QueryProperties[ATTRIBUTE_POLICY_ID].ToString();
				}
                return policy;
			}
			set
			{
				try
				{
					Request.SetAttribute(ATTRIBUTE_QUERY, "");
					AddQueryProperty(ATTRIBUTE_POLICY_ID, value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}
        
		///<summary> Get or set the user name related to the device.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - userName.
		///	</summary>
        public string UserName
		{
			get
			{
                string userName = "";
                if( QueryProperties[ATTRIBUTE_USER_NAME] != null ) 
                {
					userName = QueryProperties[ATTRIBUTE_USER_NAME].ToString();
				}
                return userName;
			}
			set
			{
				try
				{
					Request.SetAttribute(ATTRIBUTE_QUERY, "");
					AddQueryProperty(ATTRIBUTE_USER_NAME, value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}

		///<summary>Get or set the device address for the specific device.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Device address.
		///	</summary>
        public string Address
		{
			get
			{
				string address = "";
				if( QueryProperties[ATTRIBUTE_ADDRESS] != null ) 
                {
					address = QueryProperties[ATTRIBUTE_ADDRESS].ToString();
				}
				return address;
			}
			set
			{
				try
				{
					Request.SetAttribute(ATTRIBUTE_QUERY, "");
					AddQueryProperty(ATTRIBUTE_ADDRESS, value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
        }

		///<summary>Get or set the name of the database.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Database name.
		///	</summary>
		public string Database
		{
			get
			{
                string database = "";
                if( QueryProperties[ATTRIBUTE_DATABASE] != null ) 
                {
					database = QueryProperties[ATTRIBUTE_DATABASE].ToString();
				}
				return database;
			}
			set
			{
				try
				{
					Request.SetAttribute(ATTRIBUTE_QUERY, "");
					AddQueryProperty(ATTRIBUTE_DATABASE, value);
				}
				catch(PSDKCException e)
				{
					throw new PSDKException(e, e.Reason);
				}
			}
		}

		///<summary> Get or set the location of the authentication file.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Authentication file
		///	</summary>
		public string CredFilePath
		{
			get
			{
				string path = "";
				
				try
				{
					path = GetAttribute("AppDescs.CredFilePath")[0].ToString();
				}
				catch (PSDKException e)
				{
					path = "";
				}
                return path;
			}
			set
			{
				SetAttribute("AppDescs.CredFilePath", value);
			}
		}

		///<summary>Get or set the application name requesting the password.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - Application name.
		///	</summary>
        public string AppID
        {
			get
			{
				string appId = "";

				try
				{
					appId = GetAttribute("AppDescs.AppID")[0].ToString();
				}
				catch (PSDKException e)
				{
					appId = "";
				}
                return appId;
			}
			set
			{
				SetAttribute("AppDescs.AppID", value);
			}
		}

		///<summary>Get or set the Reason for supplying a password for external audit.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// string - The Reason.
		///	</summary>
		public string Reason
		{
			get
			{
				string reason = "";
				try
				{
					reason = GetAttribute("Reason")[0].ToString();
				}
				catch (PSDKException e)
				{
					reason = "";
				}
                return reason;
			}
			set
			{
				SetAttribute("Reason", value);
			}
		}

		///<summary>Get or set the connection port to be used for accessing the server.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// Int - Port number.
		///	</summary>
		public int ConnectionPort
		{
            get
			{
                return Request.GetConnectionParams().ConnectionPort;
            }
            set
			{
				try
				{
					// An invalid port is replaced silently with the default port instead of
					// throwing.
					Request.SetConnectionPort(value.ToString());
				}
				catch(PSDKCConnectionKeyValIsInvalid )
				{
					Request.SetConnectionPort(TellaRo.AIM.NetPasswordSDK.Common.PSDKCRequest.ConnectionParams.DEFAULT_PORT_NUM.ToString());
				}
			}
		}
		
		///<summary>Sets the connection timeout value.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// Int - Timeout value.
		///	</summary>
		public int ConnectionTimeout
		{
			get
			{
				return Request.GetConnectionParams().ConnectionTimeout;
			}
			set
			{
				try
				{
					// An invalid timeout falls back silently to the default timeout.
					Request.SetConnectionTimeout(value.ToString());
				}
				catch(PSDKCConnectionKeyValIsInvalid )
				{
					Request.SetConnectionTimeout(TellaRo.AIM.NetPasswordSDK.Common.PSDKCRequest.ConnectionParams.DEFAULT_TIMEOUT.ToString());
				}
			}
		}

		///<summary>FailRequestOnPasswordChange determines if the function will return an exception if the password cannot be retrieved from the Vault right away because it is in the middle of change process. Without this flag, the value that will be returned is the new password that is
		/// waiting in the PSM for verification.
		/// <br></br>
		/// Property Value:
		/// <br></br>
		/// bool - This flag is set to false by default.
		///	</summary>
		public bool FailRequestOnPasswordChange
		{
			get
			{
				bool failRequestOnPasswordChange= false;
				try
				{
				    // A missing attribute gives false. A value that is not "True" or "False" makes
				    // bool.Parse throw FormatException, which is not caught here.
				    failRequestOnPasswordChange= bool.Parse(GetAttribute("FailRequestOnPasswordChange")[0].ToString());
				}
				catch (PSDKException e)
				{
				    failRequestOnPasswordChange= false;
				}
                return failRequestOnPasswordChange;
			}
			set
			{
				SetAttribute("FailRequestOnPasswordChange", value.ToString());
			}
		}

		/// <summary> 
		/// Sets an attribute. This method is used for internal usage. 
		/// <br></br>
		/// Parameters:<br></br>
		/// attrName - Attribute name.<br></br>
		/// attrVal  - Attribute value.
		/// <br></br>
		/// </summary>
		public void SetAttribute(string attrName, string attrVal)
		{
			try
			{
				Request.SetAttribute(attrName, attrVal);
			}
			catch(PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}
		
		/// <summary> 
		/// Gets an attribute.
		/// <br></br>
		/// Parameters:<br></br>
		/// attrName - Attribute name.
		/// <br></br>
		/// </summary>

        protected System.Collections.ArrayList GetAttribute(string attrName)
		{
			try
			{
				return Request.GetAttribute(attrName);
			}
			catch (PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}

		/// <summary>
		/// Order matters: the query and required properties must be written into the request before
		/// it is returned to be run.
		/// </summary>
		internal PSDKCRequest GetInternalRequest()
		{
			try
			{
				BuildQuery();
				BuildRequiredProperties();
				return Request;
			}
			catch (PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}
		/// <summary>
		/// Replaces any earlier value under the same name, case-insensitively. Null is rejected
		/// with NPSDK001E.
		/// </summary>
		protected void AddQueryProperty(string propName, string propValue)
		{
			try
			{
				if (QueryProperties.Contains(propName))
				{
					QueryProperties.Remove(propName);
				}

				if(propValue!=null)
				{
					QueryProperties.Add(propName, propValue);
				}
				else
				{
					throw new PSDKException(ToString(), string.Format("NPSDK001E Value [{0}] is not valid for attribute [{1}]", "null", propName));
				}
			}
			catch(ArgumentNullException argEx)
			{
				throw new PSDKException(argEx, string.Format("NPSDK001E Value [{0}] is not valid for attribute [{1}]", "null", propName));	
			}
		}

		/// <summary>
		/// Builds "Safe=S;Object=O" from the criteria only when no explicit query exists. Hashtable
		/// order is unspecified, so the order of the pairs can vary.
		/// </summary>
		protected void BuildQuery()
		{
			string query = Request.GetAttribute(ATTRIBUTE_QUERY )[0].ToString();

			if (query.Length == 0 && QueryProperties.Count != 0)
			{
				foreach (String propName in QueryProperties.Keys)
				{
					string propValue = QueryProperties[propName].ToString();
					
					if(query.Length != 0 )
					{
						query = query + ";";
					}
					
					query = query + propName + "=" + propValue;					
				}
			}

			Request.SetAttribute(ATTRIBUTE_QUERY, query);			
		}

		/// <summary>
		/// Each required property is written as its own "RequiredProps" value. The list is then
		/// cleared so the next build does not send them again.
		/// </summary>
		protected void BuildRequiredProperties()
		{
			foreach(string reqProp in RequiredProperties)
			{
				Request.SetAttribute("RequiredProps", reqProp);
			}

			m_RequiredProperties = new System.Collections.ArrayList();
		}
	}
}
