/*
 * Abstract base for response messages that adds a single integer response ID on top of
 * APPMessageElement. WriteToXML nests a ResponseBase element under the node handled by the base,
 * and LoadFromXML finds it there. Both return that ResponseBase node so a subclass such as
 * APPPasswordResponse can place or find its own element inside it. GetAttribute and SetAttribute
 * recognise only ResponseID and throw for every other name, which ends the lookup for subclasses
 * that pass unknown names here.
 */
using System;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;


namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{

	/// <summary>
	/// Base for response.
	/// </summary>
	internal abstract class APPResponseBase : APPMessageElement 
	{
		//-----------------------------------------------------------------
		// Data Members
		//-----------------------------------------------------------------
		protected int m_ResponseID;
	
		//-----------------------------------------------------------------
		// Construction
		//-----------------------------------------------------------------
		public APPResponseBase()
		{
			// A default-built response reports ResponseID 0 until it is loaded or set.
			ResponseID = 0;
		}
		public APPResponseBase(int responseId)
		{
			m_ResponseID = responseId;
		}

		//-----------------------------------------------------------------
		// Implementation
		//-----------------------------------------------------------------
		
		//-----------------------------------------------------------------
		// Method: WriteToXML
		//-----------------------------------------------------------------
		// Write to XML
		//-----------------------------------------------------------------
		// Parameters:
		/// <param name="protocolVersion">Protocol Version</param> 
		/// <param name="document">XML Document</param> 
		/// <param name="docNode">XML Node</param> 
		/// Returns :System.Xml.XmlNode
		//-----------------------------------------------------------------
		public override System.Xml.XmlNode WriteToXML (int protocolVersion,System.Xml.XmlDocument document,System.Xml.XmlNode docNode)
		{
			System.Xml.XmlNode elemNode = base.WriteToXML(protocolVersion,document,docNode);
			// ResponseBase is attached under the base's element before that element joins docNode,
			// and it is then returned for the subclass to fill.
			System.Xml.XmlNode newNode = document.CreateElement("ResponseBase");
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document,"ResponseID",m_ResponseID,newNode);
			elemNode.AppendChild(newNode);
			docNode.AppendChild(elemNode);
			return newNode;
		}

		//-----------------------------------------------------------------
		// Method: LoadFromXML
		//-----------------------------------------------------------------
		// Load from XML node
		//-----------------------------------------------------------------
		// Parameters: 
		/// <param name="protocolVersion">Integer </param> 
		/// <param name="document">XML Document</param> 
		/// <param name="docNode">XML node</param> 
		/// Returns :System.xml.XmlNode

		//-----------------------------------------------------------------
		public override System.Xml.XmlNode LoadFromXML(int protocolVersion,System.Xml.XmlDocument document,System.Xml.XmlNode docNode)
		{

			ArrayList arrNewNodesList = null;
			System.Xml.XmlNode newNode = null;
			System.Xml.XmlNodeList xmlNodesList = null;

			//Call Base Class to get base class data
			arrNewNodesList = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion,document,docNode),"ResponseBase");
			//Check number of ResponseBase Nodes
			if( (arrNewNodesList == null) || (arrNewNodesList.Count != 1) )
				throw new APPProtocolInvalidXMLException("RequestBase",string.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once","ResponseBase"),-1,-1);            

			// Get the newNode that holds all base data
			newNode = (XmlNode)arrNewNodesList[0];
			
			// Loop on all child nodes and parse them
			xmlNodesList = newNode.ChildNodes;
			if(xmlNodesList != null)
			{
				for(int i =0;i < xmlNodesList.Count;i=i+1)
				{
					System.Xml.XmlNode tmpNode = xmlNodesList[i];
					// Only element children named ResponseID, in any case, are read. A repeated
					// ResponseID overwrites the earlier value.
					if(tmpNode.NodeType == System.Xml.XmlNodeType.Element) 
						if(0 == String.Compare(tmpNode.Name.ToLower(),"ResponseID".ToLower(),true))
							m_ResponseID = AppProviderProtocolXMLUtils.loadXMLValueInt(tmpNode);
				}
			}

			// Returns ResponseBase so that APPPasswordResponse can search its children for
			// PasswordResponse.
			return newNode;
		
		}

		//-----------------------------------------------------------------
		// Method: ResponseID
		//-----------------------------------------------------------------
		// Get the m_ResponseID member
		//-----------------------------------------------------------------
		protected int ResponseID
		{
			get{return m_ResponseID;}
			set { m_ResponseID = value;}
		}
		// Get the attribute value in the current object
		public override ArrayList GetAttribute(string attrName)
		{
			ArrayList retVal = new ArrayList();
			bool bSuccess = false;
			string errorStr = "";
			// Only the category part of the name is compared, so any bracketed part split off by
			// PrepareAttributeName is ignored here.
			String category = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();

			if( 0 == String.Compare(category.ToLower(),"ResponseID".ToLower(),true))
			{
				bSuccess = true;
				// The ID comes back as text, for example "0" from the default constructor.
				retVal.Add(m_ResponseID.ToString());
			}
			else
			{
				errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
			}
			
			if(!bSuccess)
			{
				throw new APPProtocolInvalidAttributeNameException("RequestBase",errorStr,-1,-1);
			}
			return retVal;
		}
		// Sets the attribute value in the current object
		public override void SetAttribute(string attrName,string attrValue)
		{
			bool bSuccess = false;
			string errorStr = "";
			
			// The try covers only name parsing and Int32.Parse. A FormatException becomes
			// PDKPR009E, while an unknown name is reported after the try as PDKPR008E.
			try
			{
				String category = APPMessageElement.PrepareAttributeName(attrName)[0].ToString();

				if(0 == String.Compare(category.ToLower(),"ResponseID".ToLower(),true))
				{
					bSuccess = true;
					m_ResponseID = Int32.Parse(attrValue);
				}
				else
				{
					errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
				}
			}
			catch(System.FormatException formatExp)
			{
				throw new APPProtocolInvalidAttributeValueException(formatExp,string.Format("PDKPR009E The value [{0}] is invalid for the attribute [{1}]",attrValue,attrName),-1,1);
			}

			if(!bSuccess)
			{
				throw new APPProtocolInvalidAttributeNameException("ResponseBase",errorStr,-1,-1);
			}
		}
		public abstract override string MessageElementType
		{get;}

	}
}
