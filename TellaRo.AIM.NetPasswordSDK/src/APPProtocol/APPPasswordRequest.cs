/*
 * Models a password request element and maps its fields to and from a PasswordRequest XML node
 * nested in the Element node that the base classes manage. Loading and writing each call
 * APPRequestBase first and return the PasswordRequest node, which subclasses then extend with
 * their own keys. Loading overwrites a field only when its key is present, so missing keys keep
 * the constructor defaults. SetAttribute and GetAttribute give string access to the same fields by
 * name, falling back to the base class for names they don't handle.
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
	 * @version		1.0
	 * @since       1.0
	 * <p>
	 * The <code>APPPasswordRequest</code> class represents a message element that requests for password information
	 * </p><p>
	 * Revision History:<BR>
	 */
	internal class APPPasswordRequest : APPRequestBase
	{
		/// <summary>
		/// This is also the name CreateMessageElement matches, ignoring case, to pick this class.
		/// </summary>
		public static string m_MessageElementType = "PasswordRequest";

		private ArrayList m_RequiredPasswordProperties;

		private bool m_bFailRequestOnPasswordChange;

		/// <summary>
		/// The parameterless constructor replaces this -1 with DEFAULT_LOCK_TIME, and the other
		/// constructor replaces it with newLockTime.
		/// </summary>
		private int m_LockTimeSec = -1;

		private string m_PasswordQuery = "";

		private int m_PasswordQueryType = -1;
		protected const string DEFAULT_REQUEST_REASON = "";
		protected const int DEFAULT_LOCK_TIME = 0;


		private string m_RequestReason = "";

		/// <summary>
		/// -1 marks the format as unset. WriteToXML omits QueryFormat for it, and LoadFromXML
		/// leaves it at -1 when the key is absent, so an unset value survives a round trip.
		/// </summary>
		private int m_PasswordQueryFormat = -1;

		public APPPasswordRequest()
		{
			// PasswordQueryFormat isn't assigned here and keeps -1, so a default request writes no
			// QueryFormat key.
			LockTimeSec = DEFAULT_LOCK_TIME;
			RequiredPasswordProperties = new ArrayList();
			PasswordQueryType = APPConsts.PASSWORD_QUERY_TYPE_KEY_VALUE;
			PasswordQuery = "";
			RequestReason = "";
			FailRequestOnPasswordChange = false;
		}


		public APPPasswordRequest(int newTimeout, Hashtable newApplicationDescriptors, int newLockTime, ArrayList newRequiredPasswordProperties, int newPasswordQueryType, string newPasswordQuery, string newRequestReason, int newPasswordQueryFormat,
			bool newFailRequestOnPasswordChange, string newRequestUUID) : base(newTimeout, newApplicationDescriptors, newRequestUUID)
		{
			LockTimeSec = newLockTime;
			// Copies the caller's list, so adding to that list later doesn't change this request.
			RequiredPasswordProperties = new ArrayList(newRequiredPasswordProperties);
			PasswordQueryType = newPasswordQueryType;
			PasswordQuery = newPasswordQuery;
			RequestReason = newRequestReason;
			PasswordQueryFormat = newPasswordQueryFormat;
			FailRequestOnPasswordChange = newFailRequestOnPasswordChange;
		}


		public override XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			ArrayList passwordRequestArray = null;
			XmlNodeList passwordRequestNodes = null;
			XmlNode passwordRequestNode = null;

			// Exactly one PasswordRequest child of the node returned by the base loader is
			// required; none or several throw APPProtocolInvalidXMLException.
			passwordRequestArray = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion, document, docNode), "PasswordRequest");
			if ((null == passwordRequestArray) || (1 != passwordRequestArray.Count))
			{
				throw new APPProtocolInvalidXMLException(m_MessageElementType, String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "PasswordRequest"), -1, -1);
			}

			passwordRequestNode = (XmlNode) passwordRequestArray[0];

			//Load up the required xml keywords from the xml file

			passwordRequestNodes = passwordRequestNode.ChildNodes;
			if (null != passwordRequestNodes)
			{
				for (int curPassReqNodes = 0; curPassReqNodes < passwordRequestNodes.Count; curPassReqNodes++)
				{
					XmlNode curNode = passwordRequestNodes[curPassReqNodes];

					// Text, whitespace and comment nodes are skipped. Element names are matched
					// ignoring case, unknown names are ignored, and a repeated key overwrites the
					// earlier value.
					if (curNode.NodeType == XmlNodeType.Element)
					{
						string nodeName = curNode.Name;

						if (String.Compare(nodeName.ToLower(), "RequiredProps".ToLower(), true) == 0)
						{
							// Replaces the whole list rather than merging with properties set
							// before loading.
							RequiredPasswordProperties = AppProviderProtocolXMLUtils.loadXMLValueList(curNode, "Prop");
						}

						if (String.Compare(nodeName.ToLower(), "QueryType".ToLower(), true) == 0)
						{
							PasswordQueryType = AppProviderProtocolXMLUtils.loadXMLValueInt(curNode);
						}
						if (String.Compare(nodeName.ToLower(), "Query".ToLower(), true) == 0)
						{
							PasswordQuery = AppProviderProtocolXMLUtils.loadXMLValueString(curNode);
						}
						if (String.Compare(nodeName.ToLower(), "LockTime".ToLower(), true) == 0)
						{
							LockTimeSec = AppProviderProtocolXMLUtils.loadXMLValueInt(curNode);
						}
						if (String.Compare(nodeName.ToLower(), "Reason".ToLower(), true) == 0)
						{
							RequestReason = AppProviderProtocolXMLUtils.loadXMLValueString(curNode);
						}

						if (String.Compare(nodeName.ToLower(), "QueryFormat".ToLower(), true) == 0)
						{
							PasswordQueryFormat = AppProviderProtocolXMLUtils.loadXMLValueInt(curNode);
						}

						if (String.Compare(nodeName.ToLower(), "FailRequestOnPasswordChange".ToLower(), true) == 0)
						{
							FailRequestOnPasswordChange = AppProviderProtocolXMLUtils.loadXMLValueBool(curNode);
						}
					}
				}
			}
			// Returned so that subclasses read their extra keys from inside PasswordRequest.
			return passwordRequestNode;
		}

		public override XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			// elementNode is what APPRequestBase.WriteToXML returns. The new PasswordRequest node
			// is appended to it once filled.
			XmlNode elementNode = base.WriteToXML(protocolVersion, document, docNode);
			XmlNode passwordRequestNode = document.CreateElement("PasswordRequest");

			AppProviderProtocolXMLUtils.writeXMLKeyList(document, "RequiredProps", "Prop", RequiredPasswordProperties, passwordRequestNode);
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, "QueryType", PasswordQueryType, passwordRequestNode);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, "Query", PasswordQuery, passwordRequestNode);
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, "LockTime", LockTimeSec, passwordRequestNode);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, "Reason", RequestReason, passwordRequestNode);

			// Checks the field directly, where -1 means unset. For example, a format of 2 is
			// written, while the default -1 writes nothing.
			if (m_PasswordQueryFormat != -1)
			{
				AppProviderProtocolXMLUtils.writeXMLKeyInt(document, "QueryFormat", PasswordQueryFormat, passwordRequestNode);
			}

			AppProviderProtocolXMLUtils.writeXMLKeyBool(document, "FailRequestOnPasswordChange", FailRequestOnPasswordChange, passwordRequestNode);

			elementNode.AppendChild(passwordRequestNode);

			// Returning the inner node rather than elementNode lets subclasses add their keys
			// beside Query and Reason.
			return passwordRequestNode;
		}

		#region Properties Accessor Methods

		/**
		 * The storage space for the keys required from AIMActivityXXX
		 */

		public ArrayList RequiredPasswordProperties
		{
			set { m_RequiredPasswordProperties = value; }
			get { return m_RequiredPasswordProperties; }
		}

		/**
		 * The form of the query string to be sent entered in the AppDesc => Query
		 */

		public string PasswordQuery
		{
			set { m_PasswordQuery = value; }
			get { return m_PasswordQuery; }
		}

		/**
		 * The query type value determines whether the query string is taken as it is
		 */

		private int PasswordQueryType
		{
			set { m_PasswordQueryType = value; }
			get { return m_PasswordQueryType; }
		}

		/**
		 * The duration the appiction will be locked before an ACK message is expected
		 */

		public int LockTimeSec
		{
			set { m_LockTimeSec = value; }
			get { return m_LockTimeSec; }
		}

		/**
		 * Holds the optional request reason entered in the ApplicationDescriptor => PasswordReason
		 */

		public string RequestReason
		{
			set { m_RequestReason = value; }
			get { return m_RequestReason; }
		}

		public int PasswordQueryFormat
		{
			set { m_PasswordQueryFormat = value; }
			get { return m_PasswordQueryFormat; }
		}

		public bool FailRequestOnPasswordChange
		{
			set { m_bFailRequestOnPasswordChange = value; }
			get { return m_bFailRequestOnPasswordChange; }
		}

		#endregion


		public override string MessageElementType
		{
			get { return m_MessageElementType; }
		}


		public override void SetAttribute(string attrName, string attrValue)
		{
			string element_name = "";
			try
			{
				// Only the name before the first dot decides the field, so LockTime.Value and
				// locktime both set LockTimeSec.
				element_name = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();
				if (String.Compare(element_name.ToLower(), "Reason".ToLower(), true) == 0)
				{
					RequestReason = attrValue;
				}
				else if (String.Compare(element_name.ToLower(), "LockTime".ToLower(), true) == 0)
				{
					// int.Parse throws FormatException on text such as abc, which becomes
					// APPProtocolInvalidAttributeValueException. OverflowException for
					// out-of-range numbers is not caught here and passes through.
					LockTimeSec = int.Parse(attrValue);
				}
				else if (String.Compare(element_name.ToLower(), "Query".ToLower(), true) == 0)
				{
					PasswordQuery = attrValue;
				}
				else if (String.Compare(element_name.ToLower(), "QueryType".ToLower(), true) == 0)
				{
					PasswordQueryType = int.Parse(attrValue);
				}
				else if (String.Compare(element_name.ToLower(), "QueryFormat".ToLower(), true) == 0)
				{
					PasswordQueryFormat = int.Parse(attrValue);
				}
				else if (String.Compare(element_name.ToLower(), "RequiredProps".ToLower(), true) == 0)
				{
					// Appends rather than replaces, so each call adds one more required property,
					// and duplicates are kept.
					RequiredPasswordProperties.Add(attrValue);
				}
				else if (String.Compare(element_name.ToLower(), "FailRequestOnPasswordChange".ToLower(), true) == 0)
				{
					// Boolean.Parse accepts true or false in any casing and throws FormatException
					// otherwise.
					FailRequestOnPasswordChange = Boolean.Parse(attrValue);
				}
				else
				{
					// Names not handled here go to APPRequestBase.SetAttribute. Any
					// FormatException it throws is wrapped the same way, since the call sits
					// inside the try.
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
			// Each result is a list of strings: one item for scalar fields, or one per entry for
			// RequiredProps, which gives an empty list when no properties are set.
			ArrayList returnArray = new ArrayList();

			string element_name = "";

			element_name = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();
			if (String.Compare(element_name.ToLower(), "Reason".ToLower(), true) == 0)
			{
				returnArray.Add(RequestReason.ToString());
			}
			else if (String.Compare(element_name.ToLower(), "LockTime".ToLower(), true) == 0)
			{
				returnArray.Add(LockTimeSec.ToString());
			}
			else if (String.Compare(element_name.ToLower(), "Query".ToLower(), true) == 0)
			{
				returnArray.Add(PasswordQuery);
			}
			else if (String.Compare(element_name.ToLower(), "QueryType".ToLower(), true) == 0)
			{
				returnArray.Add(PasswordQueryType.ToString());
			}
			else if (String.Compare(element_name.ToLower(), "QueryFormat".ToLower(), true) == 0)
			{
				returnArray.Add(PasswordQueryFormat.ToString());
			}
			else if (String.Compare(element_name.ToLower(), "RequiredProps".ToLower(), true) == 0)
			{
				for (int curRequiredPwdElements = 0; curRequiredPwdElements < RequiredPasswordProperties.Count; curRequiredPwdElements++)
				{
					returnArray.Add(RequiredPasswordProperties[curRequiredPwdElements].ToString());
				}
			}
			else if (String.Compare(element_name.ToLower(), "FailRequestOnPasswordChange".ToLower(), true) == 0)
			{
				returnArray.Add(FailRequestOnPasswordChange.ToString());
			}
			else
			{
				// Names not matched here are answered by APPRequestBase, whose list replaces the
				// empty one created above.
				returnArray = base.GetAttribute(attrName);
			}

			return returnArray;
		}
	} //APPPasswordRequest
} //TellaRo.AIM.NetPasswordSDK.APPProtocol
