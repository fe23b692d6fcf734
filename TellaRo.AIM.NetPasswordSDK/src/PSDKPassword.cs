using System;
using System.Collections;
using System.Runtime.CompilerServices;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.Common;

namespace TellaRo.AIM.NetPasswordSDK
{
	/// <summary>
	/// A class that holds all the response attributes returned by .NET PasswordSDK (attributes as Provider opaque attributes, together with a return code and reason).<br></br>
	///	Usage instructions are also included below.<br></br>
	///
	///	The .NET Password SDK is the core engine that serves as the backend of all the .NET PasswordSDK APIs.<br></br>
	///	It handles the logic of building the various protocol requests to Provider and/or TellaRo Vault, executing these requests and returning a response.
	/// </summary>

		//---------------------------CLASS SUMMARY-------------------------------
		//
		// PSDKPassword - all data returned by .Net PasswordSDK about the password, after a call to PasswordSDK.GetPassword().
		//
		//-----------------------------------------------------------------------
	public class PSDKPassword
	{	
		/// <summary>
		/// Returns the response returned from .NET PasswordSDK's call to Provider.
		/// </summary>
		private PSDKCResponse m_Response;

		private const string PASSWORD_PROPERTIES_USERNAME	= "UserName";
		private const string PASSWORD_PROPERTIES_ADDRESS	= "Address";
		private const string PASSWORD_PROPERTIES_POLICY_ID	= "PolicyId";
		private const string PASSWORD_PROPERTIES_DATABASE	= "Database";

		/// <summary>
		/// Holds the response as given; every property reads from it lazily.
		/// </summary>
		internal PSDKPassword( PSDKCResponse response ) 
		{ 
			m_Response			= response;			
		}
		/// <summary>
		/// 
		///Returns the database name related to the retrieved password.		///
		/// <br></br>
		/// Returns:
		/// <br></br>
		///	The database name related to the retrieved password.<br></br>
		///	if fails - returns blank.
		///	</summary>
        public string Database
        {
            // Any failure to read the attribute yields an empty string instead of an exception, as
            // in the other getters here.
            get
			{
                string database = "";
                try
                {
                    // Password properties live under the "PassProps." prefix, for example
                    // "PassProps.Database".
                    database = GetAttribute("PassProps." + PASSWORD_PROPERTIES_DATABASE);
				}
				catch (PSDKException e)
				{
				    database  = "";
				}
                return database ;
			}
		}

		///<summary> Returns the policy ID name related to the retrieved password.
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	The policy ID name related to the retrieved password.<br></br>
		///	if fails - returns blank.
		///	</summary>
		public string PolicyID
		{
			get
			{
                string policy = "";
                try
                {

                    policy = GetAttribute("PassProps." + PASSWORD_PROPERTIES_POLICY_ID);
				}
				catch (PSDKException e)
				{
					policy  = "";
				}
                return policy;
			}
		}

		///<summary>Returns the user name related to the retrieved password.
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	The user name related to the retrieved password.<br></br>
		///	if fails - returns blank.
		///	</summary>
        
		public string UserName
		{
			get
			{
				string userName = "";
				try
				{
					userName = GetAttribute("PassProps." + PASSWORD_PROPERTIES_USERNAME);
				}
				catch (PSDKException e)
				{
					userName  = "";
				}
                return userName;
			}
		}		

		///<summary>Returns the password itself.
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	The requested password.<br></br>
		///	if fails - returns blank.
		///	</summary>
		public string Content
		{
			get
			{
				string password = "";
				try
				{
					// The password itself is a top-level attribute, without the "PassProps."
					// prefix.
					password = GetAttribute("Password");
				}
				catch (PSDKException e)
				{
					password = "";
				}
                return password;
			}
		}
       
		///<summary>Returns the address related to the retrieved password.
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	The address related to the retrieved password.<br></br>
		///	if fails - returns blank.
		///	</summary>
		public string Address
		{
			get
			{
                string address = "";
                try
                {
                    address = GetAttribute("PassProps." + PASSWORD_PROPERTIES_ADDRESS);
				}
				catch (PSDKException e)
				{
                    address  = "";
				}
                return address;
			}
		}

		/// <summary> 
		/// Gets an attribute from the response, associated for internal use.
		/// <br></br>
		/// Parameters:<br></br>
        /// attrName - Attribute name
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	Array of attributes.
		/// </summary>
		public System.Collections.ArrayList GetAttributeList(string attrName)
		{
			try
			{
				// Returns every value for the name; lower-layer failures become PSDKException.
				return m_Response.GetAttribute(attrName);
			}
			catch (PSDKCException e)
			{
				throw new PSDKException(e, e.Reason);
			}
		}

		/// <summary>
		/// Returns the value of an attribute, for internal use
		/// <br></br>
		/// Parameters:<br></br>
        /// attrName - Attribute name
		/// <br></br>
		/// Returns:
		/// <br></br>
        ///	Value of the required attribute.
		/// </summary>
        public string GetAttribute(string attrName)
		{
			// Only the first value is returned. An empty list throws an index exception, not a
			// PSDKException, so the property getters do not catch it.
			return GetAttributeList(attrName)[0].ToString();;
		}

		///<summary> Returns the password properties includes all properties,
		/// for example: User name, address, device....
		/// <br></br>
		/// Returns:
		/// <br></br>
		/// HashTable composed from public type,Value (Type,Name).<br></br>
		///	</summary>

        public System.Collections.Hashtable PasswordProperties
       {
            get
            {
                // Returns a new table with case-insensitive keys each time, so "username" and
                // "UserName" find the same entry.
                return new System.Collections.Hashtable(m_Response.PasswordProperties, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
            }
        }
        
	}
}
