using System;
using System.Xml;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Error reply carrying a numeric code and a message; the defaults -1 and empty string mean no
	/// error data was loaded.
	/// </summary>
	internal class APPErrorResponse : APPResponseBase 
	{
		protected string	m_errMsg	= null;
		protected int		m_errCode	= -1;

		#region Construction
		/// <summary>
		/// First-stage constructor
		/// </summary>
		public APPErrorResponse()
		{
			// Set through the properties so the parameterless form starts at -1 and an empty
			// message rather than null.
			ErrorMessage = "";
			ErrorCode = -1;
		}

		/// <summary>
		/// Second-stage constructor
		/// </summary>
		public APPErrorResponse(int responseID, string errorMsg, int errorCode):
			base(responseID)
		{
			ErrorMessage = errorMsg;
			ErrorCode = errorCode;
		}
		#endregion Construction

		#region Implementation of APPISerializable

		#region LoadFromXML
		/// <summary>
		/// Load Message from XML document, expected format:
		/// <Element ElementType="ErrorRsponse">
		///     <ErrorResponse>
		///		     <ErrorCode>...</ErrorCode>
		///		     <ErrorMsg>...</ErrorMsg>
		///		 </ErrorResponse>    
		/// </Element>
		/// </summary>
		/// <param name="protocolVersion">Provider protocol version (assumed to be always identifical to SDK protocol version</param>
		/// <param name="document">the XML document to load from</param>
		/// <param name="docNode">the XML document sub-node, specifying the element to parse</param>
		/// <returns>the parsed XML node</returns>
		public override XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			XmlNode errorResponseNode         = null;
			
			// The base class consumes the Element wrapper; exactly one ErrorResponse child is
			// required or parsing fails.
			ArrayList list = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion, document, docNode), "ErrorResponse");
			if (list == null || list.Count != 1)
			{
				throw new APPProtocolInvalidXMLException(ToString(), String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "ErrorResponse"), -1, -1);
			}

			errorResponseNode         = (XmlNode)list[0];
			XmlNodeList messageChildrenNodes    = errorResponseNode.ChildNodes;
			if (messageChildrenNodes != null)
			{
				for (int i=0; i<messageChildrenNodes.Count; i++)
				{
					XmlNode messageChildNode    = messageChildrenNodes[i];
					if(messageChildNode.NodeType == XmlNodeType.Element)
					{
						string childTagName        = messageChildNode.Name;
						// Tag matching ignores case, so ERRORCODE and errorcode are both accepted;
						// a repeated tag overwrites the earlier value.
						if (String.Compare(childTagName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_CODE.ToLower(), true) == 0)
						{
							// A missing ErrorCode tag leaves the code at its previous value, -1
							// for a fresh instance.
							ErrorCode = AppProviderProtocolXMLUtils.loadXMLValueInt(messageChildNode);
						}
						// Not an else-if, but the two names differ, so at most one branch runs per
						// child.
						if (String.Compare(childTagName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_MESSAGE.ToLower(), true) == 0)
						{
							ErrorMessage = AppProviderProtocolXMLUtils.loadXMLValueString(messageChildNode);
						}
					}
				} // end of for (int i=0; < messageChildrenNodes.Count; i++)
			}

			return errorResponseNode;
		}

		/// <summary>
		/// Serialize to XML document
		/// </summary>
		/// <param name="protocolVersion">Provider protocol version (assumed to be always identifical to SDK protocol version</param>
		/// <param name="document">the XML document to write to</param>
		/// <param name="docNode">the XML document sub-node, to be replaced with the serialized node form</param>
		/// <returns>the serialized XML node</returns>
		public override XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)  
		{
			XmlNode msgNode = base.WriteToXML(protocolVersion, document, docNode);
			XmlNode errorResponseNode = document.CreateElement("ErrorResponse");
			// Code is written before message; readers here do not depend on order, since they
			// match by name.
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, APPConsts.ERROR_RESPONSE_ERROR_CODE, ErrorCode, errorResponseNode);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, APPConsts.ERROR_RESPONSE_ERROR_MESSAGE, ErrorMessage, errorResponseNode);
			// The body is attached only after it is filled, under the wrapper returned by the
			// base.
			msgNode.AppendChild(errorResponseNode);			
			return errorResponseNode;
		}
		#endregion LoadFromXML

		#endregion

		#region Public methods

		public string ErrorMessage
		{
			get{return m_errMsg;}
			set {m_errMsg = value;}
		}

		public int ErrorCode
		{
			get{return m_errCode;}
			set{m_errCode = value;}
		}

		#region Implementation of APPIMessage
		/// <summary>
		/// APPErrorResponse message element type
		/// </summary>
		public static string m_MessageElementType = "ErrorResponse";
		/// <summary>
		/// APPErrorResponse message element type
		/// </summary>
		public override string MessageElementType 
		{
			get {return m_MessageElementType;}
		}
		#endregion Implementation of APPIMessage

		#region Atribute manipulation
		/// <summary>
		/// Gets value of class public Attribute by name
		/// </summary>
		/// <param name="attrName">Name of the attribute to get</param>
		/// <returns>ArrayList, containing attribute value. In case of expected but not present attribute, an empty list is returned</returns>
		public override ArrayList GetAttribute(string attrName)
		{
			ArrayList retList = new ArrayList();
			// The error code is returned as its decimal text, so it can be passed back to
			// SetAttribute unchanged.
			if (String.Compare(attrName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_CODE.ToLower(), true) == 0)
			{
				retList.Add(ErrorCode.ToString());
			}
			else if (String.Compare(attrName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_MESSAGE.ToLower(), true) == 0)
			{
				retList.Add(ErrorMessage);
			}
			else if (String.Compare(attrName.ToLower(), APPConsts.XML_KEY_RESPONSE_BASE_ID.ToLower(), true) == 0)
			{
				// Response ID is answered here from the base field rather than delegating.
				retList.Add(m_ResponseID.ToString());
			}
			else
			{
				// Unknown names fall through to the base, which decides what an unrecognized name
				// yields.
				retList = base.GetAttribute(attrName);
			}
			return retList;
		}

		/// <summary>
		/// Sets value of class public Attribute by name
		/// </summary>
		/// <param name="attrName">Name of the attribute to get</param>
		/// <param name="attrValue">Value of the attribute to set</param>
		public override void SetAttribute(string attrName, string attrValue)
		{
			try
			{
				if (String.Compare(attrName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_CODE.ToLower(), true) == 0)
				{
					// Int32.Parse throws FormatException on non-numeric text, turned below into a
					// protocol error; overflow raises OverflowException, which is not caught.
					ErrorCode = System.Int32.Parse(attrValue);
				}
				else if (String.Compare(attrName.ToLower(), APPConsts.ERROR_RESPONSE_ERROR_MESSAGE.ToLower(), true) == 0)
				{
					ErrorMessage = attrValue;
				}
				else
				{
					base.SetAttribute(attrName, attrValue);
				}
			}
			catch (FormatException e)
			{
				throw new APPProtocolInvalidAttributeValueException(e, String.Format ("PDKPR009E The value [{0}] is invalid for the attribute [{1}]", attrValue, attrName), -1, -1);
			}
		}

		#endregion Atribute manipulation

		#endregion Public methods
	}
}
