/*
 * Abstract base for every element carried in a message, plus static helpers shared by the
 * subclasses. Its WriteToXML and LoadFromXML form the bottom of a chain that subclasses extend by
 * calling the base first: writing creates an Element node tagged with ElementType, and loading
 * checks that the node is named Element. ExtractElementTypeFromXML and CreateMessageElement
 * together turn a parsed Element into the right subclass instance by its type name. The remaining
 * helpers split dotted attribute names and do case-insensitive lookups in a Hashtable.
 */
#region Using directives

using System;
using System.Collections;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;


#endregion

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/**
	 * @version       1.0
	 * @since		 1.0
	 * <p>
	 * The <code>APPMessageElement</code> is an abstract class representing all messages elements in an ApplicationProvider<->PVWA message
	 * <p>
	 * <p>
	 * Revision history:<BR>
	 */
	internal abstract class APPMessageElement : APPIPropertiesMgr, APPISerializable
	{
		public abstract string MessageElementType { get; }


		/**
		 * Method to get a given attribute from the message element contents
		 */

		public abstract ArrayList GetAttribute(string attrName);


		/**
		 * Method to set a given attribute within this message element
		 */
		public abstract void SetAttribute(string attrName, string attrValue);


		/**
		 * Constructor
		 */

		public APPMessageElement()
		{
		}


		/// <summary>
		/// Returns the new Element node without appending it to docNode. Subclasses receive it from
		/// this call and add their own children to it.
		/// </summary>
		public virtual XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			XmlElement element = document.CreateElement("Element");
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, "ElementType", this.MessageElementType, element);

			return element;
		}


		public virtual XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			// The name is compared ignoring case, so element or ELEMENT both pass. The node is
			// returned unchanged for the subclass to read from.
			if (String.Compare(docNode.Name.ToLower(), "Element".ToLower(), true) != 0)
			{
				throw new APPProtocolInvalidXMLException(ToString(), String.Format("PDKPR004E Expected XML key [{0}] does not exist", "Element"), -1, -1);
			}
			return docNode;
		}


		public static string ExtractElementTypeFromXML(XmlDocument document, XmlNode docNode)
		{
			ArrayList elementTypeArray = XMLUtiles.GetChildElementsByTagName(docNode, "ElementType");
			// Exactly one direct ElementType child is required; none or several throw.
			if (1 != elementTypeArray.Count)
			{
				throw new APPProtocolInvalidXMLException("STATIC", String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "ElementType"), -1, -1);
			}

			XmlNode typeElement = (XmlNode) elementTypeArray[0];
			if (String.Compare(typeElement.Name.ToLower(), "ElementType".ToLower(), true) != 0)
			{
				throw new APPProtocolInvalidXMLException("STATIC", String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "ElementType"), -1, -1);
			}

			string messageElementType = AppProviderProtocolXMLUtils.loadXMLValueString(typeElement);

			return messageElementType;
		}

		/// <summary>
		/// Matching against each subclass's static m_MessageElementType ignores case, so
		/// passwordrequest yields an APPPasswordRequest. Any name not covered by the six checks
		/// throws APPProtocolInvalidRequestTypeException.
		/// </summary>
		public static APPMessageElement CreateMessageElement(string messageElementType)
		{
			if (String.Compare(messageElementType.ToLower(), APPPasswordRequest.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPPasswordRequest();
			}
			if (String.Compare(messageElementType.ToLower(), APPPasswordProxyRequest.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPPasswordProxyRequest();
			}
			if (String.Compare(messageElementType.ToLower(), APPPasswordWebserviceRequest.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPPasswordWebserviceRequest();
			}
			if (String.Compare(messageElementType.ToLower(), APPPasswordResponse.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPPasswordResponse();
			}
			if (String.Compare(messageElementType.ToLower(), APPErrorResponse.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPErrorResponse();
			}
			if (String.Compare(messageElementType.ToLower(), APPAckResponse.m_MessageElementType.ToLower(), true) == 0)
			{
				return new APPAckResponse();
			}
			throw new APPProtocolInvalidRequestTypeException("STATIC", String.Format("PDKPR002E Message element type [{0}] is unknown", messageElementType.ToString()), -1, -1);
		}

		/// <summary>
		/// Splits at the first dot into a two-item list of element name and sub-attribute. For
		/// example, Reason.Value gives [Reason, Value], a.b.c gives [a, b.c], and LockTime gives
		/// [LockTime, ""].
		/// </summary>
		public static ArrayList PrepareAttributeName(string attribute)
		{
			ArrayList attributes = new ArrayList();

			int index = -1;

			String attr_ele = "";
			String attr_attr = "";
			index = attribute.IndexOf(".");
			if (index != -1)
			{
				attr_ele = attribute.Substring(0, index);
				attr_attr = attribute.Substring(index + 1, (attribute.Length - (index + 1)));
			}
			else
			{
				attr_ele = attribute;
				attr_attr = "";
			}

			attributes.Add(attr_ele);
			attributes.Add(attr_attr);

			return attributes;
		}


		//--Hash functions

		public static object GetHashtableValue(Hashtable hashtable, string keyToFind)
		{
			// Defaults to case-insensitive matching and hands back the string result typed as
			// object.
			return GetHashtableValue(hashtable, keyToFind, true);
		}


		/// <summary>
		/// Scans every key linearly instead of using the table's own lookup, stopping at the first
		/// match. With ignoreCase, enumeration order decides which of several case-variant keys
		/// wins. A missing key yields an empty string, and any found value is returned through
		/// ToString.
		/// </summary>
		public static string GetHashtableValue(Hashtable hashtable, string keyToFind, bool ignoreCase)
		{
			object valueToFind = "";

			if (hashtable.Count > 0)
			{
				foreach (string curKey in hashtable.Keys)
				{
					if (ignoreCase)
					{
						if (String.Compare(keyToFind.ToLower(), curKey.ToLower(), true) == 0)
						{
							valueToFind = hashtable[curKey];
							break;
						}
					}
					else
					{
						if (String.Compare(keyToFind, curKey, false) == 0)
						{
							valueToFind = hashtable[curKey];
							break;
						}
					}
				} //end-for
			}
			return valueToFind.ToString();
		}


		public static bool IsHashtableContainsKey(Hashtable hashtable, string key)
		{
			return IsHashtableContainsKey(hashtable, key, true);
		}

		/// <summary>
		/// Presence is inferred from the looked-up string, so a key whose value converts to an
		/// empty string reports false, just like a missing key.
		/// </summary>
		public static bool IsHashtableContainsKey(Hashtable hashtable, string compareKey, bool ignoreCase)
		{
			bool res = false;

			if (GetHashtableValue(hashtable, compareKey, ignoreCase).CompareTo("") != 0)
				res = true;

			return res;
		}
	} //APPMessageElement
} //TellaRo.AIM.NetPasswordSDK.APPProtocol
