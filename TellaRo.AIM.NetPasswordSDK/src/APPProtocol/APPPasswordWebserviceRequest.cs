using System;
using System.Collections;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/**
	 * @version       1.0
	 * @since        1.0
	 * <p>
	 * The <code>APPPasswordWebserviceRequest</code> class represents a message element to pass password requests through the web service
	 * </p><p>
	 * Revision History:<BR>
	 */
	internal class APPPasswordWebserviceRequest : APPPasswordRequest
	{
		/// <summary>
		/// Wire name checked by CreateMessageElement to select this class.
		/// </summary>
		public static String m_MessageElementType = "PasswordWebserviceRequest";

		private Hashtable m_RemoteApplicationDescriptors;

		/**
		 * Constructor for an empty request
		 */

		public APPPasswordWebserviceRequest()
		{
			// Descriptor keys are compared without case.
			RemoteApplicationDescriptors = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
		}

		/**
		 * Constructor to allow setting all attribute values
		 */

		public APPPasswordWebserviceRequest(int newTimeout, Hashtable newApplicationDescriptors, int newLockTime, ArrayList newRequiredPasswordProperties, int newPasswordQueryType, string newPasswordQuery, string newRequestReason, int newPasswordQueryFormat,
			Hashtable newRemoteApplicationDescriptors, bool newFailRequestOnPasswordChange = false, string newUuid = "") : base(newTimeout, newApplicationDescriptors, newLockTime, newRequiredPasswordProperties, newPasswordQueryType, newPasswordQuery, newRequestReason,
			newPasswordQueryFormat, newFailRequestOnPasswordChange, newUuid)
		{
			// Copies the caller's table into a case-insensitive one. A null table throws.
			RemoteApplicationDescriptors = new Hashtable(newRemoteApplicationDescriptors, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
		}

		//-----------------------------------------------------------
		//Virtual Methods

		/**
		 * Format of the XML:
		 *	<PasswordWebserviceRequest>
		 *	     <Timeout>...</Timeout>
		 *	     <Versions>...</Versions>
		 *	     <LegacyAppDescriptors>
		 *		<ResourceName Value="...">
		 *	     </LegacyAppDescriptors>
		 *	     <RequiredProps>...</RequiredProps>
		 *	     <Query>...</Query>
		 *	     <QueryType>...</QueryType>
		 *	     <LockTime>...</LockTime>
		 *	     <Reason>...</Reason>
		 *	     <RemoteAppDescs>
		 * 	                <ResourceName Value="...">
		 * 	     </RemoteAppDescs>
		 *	</PasswordWebserviceRequest>
		 */

		public override XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			// The same descriptor handling as the proxy request, but with no trigger.
			ArrayList tmpArray = null;
			XmlNode tmpNode = null;
			XmlNode baseNode = base.LoadFromXML(protocolVersion, document, docNode);
			tmpArray = XMLUtiles.GetChildElementsByTagName(baseNode, "RemoteAppDescs");


			// Only a single child is read; otherwise the current descriptors remain.
			if (null != tmpArray && 1 == tmpArray.Count)
			{
				tmpNode = (XmlNode) tmpArray[0];

				if (String.Compare(tmpNode.Name, "RemoteAppDescs", true) == 0)
				{
					// Replaces the table with whatever the helper returns, which may not compare
					// keys without case.
					RemoteApplicationDescriptors = AppProviderProtocolXMLUtils.loadXMLValueHashtable(tmpNode);
				}
			}

			// The result is null when no single descriptor child was found.
			return tmpNode;
		}


		/// <summary>
		/// Descriptors are written inside the PasswordRequest node returned by the base class.
		/// </summary>
		public override XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			XmlNode node = base.WriteToXML(protocolVersion, document, docNode);

			AppProviderProtocolXMLUtils.writeXMLKeyHashtable(document, "RemoteAppDescs", RemoteApplicationDescriptors, node);

			return node;
		}

		#region Properties Accessor Methods

		/**
		 * The set of version dependant Application Descriptor name/value pairs sent to the remote vault during a proxy request
		 */

		public Hashtable RemoteApplicationDescriptors
		{
			set { m_RemoteApplicationDescriptors = value; }
			get { return m_RemoteApplicationDescriptors; }
		}

		#endregion


		/// <summary>
		/// Overridden so that ElementType carries the web service type name.
		/// </summary>
		public override string MessageElementType
		{
			get { return m_MessageElementType; }
		}
	} //APPPasswordWebserviceRequest
} //TellaRo.AIM.NetPasswordSDK.APPProtocol
