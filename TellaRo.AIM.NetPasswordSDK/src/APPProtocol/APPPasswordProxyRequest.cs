/*
 * Extends the password request with a second descriptor table and a trigger string, both
 * serialized alongside the base request's fields. Loading and writing call the base first and work
 * inside the PasswordRequest node it returns, so RemoteAppDescs and GetPwdTrigger are stored as
 * children of that node. SetAttribute and GetAttribute handle only the GetPwdTrigger name
 * themselves and pass every other name to APPPasswordRequest. CreateMessageElement matches the
 * type name in m_MessageElementType to build this class when a message is loaded.
 */
#region Using directives

using System;
using System.Collections;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;

#endregion

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/**
	 * @version       1.0
	 * @since        1.0
	 * <p>
	 * The <code>APPPasswordProxyRequest</code> class represents a proxy message element to pass password requests to PVWA
	 * </p><p>
	 * Revision History:<BR>
	 */
	internal class APPPasswordProxyRequest : APPPasswordRequest
	{
		/// <summary>
		/// Written as ElementType and matched ignoring case by CreateMessageElement. Changing it
		/// changes which incoming elements map to this class.
		/// </summary>
		public static string m_MessageElementType = "PasswordProxyRequest";

		private Hashtable m_RemoteApplicationDescriptors;

		/// <summary>
		/// Defaults to the name of the Application member. LoadFromXML keeps this value when the
		/// XML carries no GetPwdTrigger node.
		/// </summary>
		private string m_GetPwdTrigger = APPConstValues.GetPwdTrigger.Application.ToString();

		/**
		 * Constructor for an empty request
		 */

		public APPPasswordProxyRequest()
		{
			// Keys are hashed and compared ignoring case, so any casing of a descriptor name finds
			// the same entry.
			RemoteApplicationDescriptors = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
		}

		/**
		 * Constructor to allow setting all attribute values
		 */

		public APPPasswordProxyRequest(int newTimeout, Hashtable newApplicationDescriptors, int newLockTime, ArrayList newRequiredPasswordProperties, int newPasswordQueryType, string newPasswordQuery, string newPwdRequestTrigger, string newRequestReason,
			int newPasswordQueryFormat, Hashtable newRemoteApplicationDescriptors, bool newFailRequestOnPasswordChange = false, string newUuid = "") : base(newTimeout, newApplicationDescriptors, newLockTime, newRequiredPasswordProperties, newPasswordQueryType, newPasswordQuery, newRequestReason,
			newPasswordQueryFormat, newFailRequestOnPasswordChange, newUuid)
		{
			// Copies the caller's table, so later changes to it don't reach this request. Keys
			// that differ only by case collide in the case-insensitive copy and throw.
			RemoteApplicationDescriptors = new Hashtable(newRemoteApplicationDescriptors, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
			m_GetPwdTrigger = newPwdRequestTrigger;
		}

		//-----------------------------------------------------------
		//Virtual Methods

		/**
		 * Format of the XML:
		 *	<PasswordProxyRequest>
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
		 *	</PasswordProxyRequest>
		 */

		public override XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			ArrayList tmpArray = null;
			XmlNode tmpNode = null;
			XmlNode baseNode = base.LoadFromXML(protocolVersion, document, docNode);

			tmpArray = XMLUtiles.GetChildElementsByTagName(baseNode, "RemoteAppDescs");


			// Absent or repeated RemoteAppDescs nodes are ignored, and the descriptors already
			// held stay in place.
			if (null != tmpArray && 1 == tmpArray.Count)
			{
				tmpNode = (XmlNode) tmpArray[0];

				if (String.Compare(tmpNode.Name, "RemoteAppDescs", true) == 0)
				{
					RemoteApplicationDescriptors = AppProviderProtocolXMLUtils.loadXMLValueHashtable(tmpNode);
				}
			}

			tmpArray = XMLUtiles.GetChildElementsByTagName(baseNode, "GetPwdTrigger");
			if ((null != tmpArray) && (tmpArray.Count == 1))
			{
				tmpNode = (XmlNode) tmpArray[0];
				string nodeName = tmpNode.Name;
				// Unlike the RemoteAppDescs check, this name test is case-sensitive.
				if ("GetPwdTrigger".Equals(nodeName))
				{
					m_GetPwdTrigger = AppProviderProtocolXMLUtils.loadXMLValueString(tmpNode);
				}
			}

			// Returns the single GetPwdTrigger child if present, otherwise the single
			// RemoteAppDescs child, or null when neither is found.
			return tmpNode;
		}


		public override XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			// node is the PasswordRequest node returned by the base writer, so both extra keys are
			// added under it.
			XmlNode node = base.WriteToXML(protocolVersion, document, docNode);

			AppProviderProtocolXMLUtils.writeXMLKeyHashtable(document, "RemoteAppDescs", RemoteApplicationDescriptors, node);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, "GetPwdTrigger", GetPwdTrigger, node);

			return node;
		}


		public override void SetAttribute(string attrName, string attrValue)
		{
			string elementName = "";
			try
			{
				// Only the part before the first dot is compared, so GetPwdTrigger.Value also sets
				// the trigger. The value is stored as given, without checking.
				elementName = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();
				if ("GetPwdTrigger".Equals(elementName, StringComparison.OrdinalIgnoreCase))
				{
					GetPwdTrigger = attrValue;
				}
				else
				{
					base.SetAttribute(attrName, attrValue);
				}
			}
			catch (FormatException fe)
			{
				throw new APPProtocolInvalidAttributeValueException(fe, String.Format("PDKPR009E The value [{0}] is invalid for the attribute [{1}]", attrValue, attrName), -1, 1);
			}
		}


		public override ArrayList GetAttribute(string attrName)
		{
			ArrayList returnArray = new ArrayList();
			string elementName = "";

			elementName = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();
			if ("GetPwdTrigger".Equals(elementName, StringComparison.OrdinalIgnoreCase))
			{
				returnArray.Add(GetPwdTrigger.ToString());
			}
			else
			{
				returnArray = base.GetAttribute(attrName);
			}

			return returnArray;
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

		public string GetPwdTrigger
		{
			get { return m_GetPwdTrigger; }
			set { m_GetPwdTrigger = value; }
		}

		#endregion


		public override string MessageElementType
		{
			get { return m_MessageElementType; }
		}
	} //APPPasswordProxyRequest
} //TellaRo.AIM.NetPasswordSDK.APPProtocol
