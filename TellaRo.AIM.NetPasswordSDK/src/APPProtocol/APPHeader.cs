using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;
namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Summary description for APPHeader.
	/// </summary>
	internal class APPHeader:APPISerializable
	{
		/// <summary>
		/// Written to and read from the Header element; nothing here checks it against the
		/// protocolVersion argument.
		/// </summary>
		public int ProtocolVersion
		{
			get {return m_protocolVersion;}
			set {m_protocolVersion = value;}
		}

		public int ProtocolInfo
		{
			get {return m_protocolInfo;}
			set {m_protocolInfo = value;}
		}
		
		protected int m_protocolVersion;
		protected int m_protocolInfo;

		/// <summary>
		/// Creates an instance of the <see cref="APPHeader"/> class 
		/// </summary>
		/// <param name="newProtocolVersion"></param> <param name="newProtocolInfo"></param>
		public APPHeader(int newProtocolVersion, int newProtocolInfo)
		{
			ProtocolVersion = newProtocolVersion;
			ProtocolInfo = newProtocolInfo;
		}
	
		/// <summary>
		/// Leaves both fields at 0 until LoadFromXML or the setters fill them.
		/// </summary>
		public APPHeader() {}
	
		/// <summary>
		/// Creates an instance of the <see cref="APPHeader"/> class 
		/// </summary>
		/// <param name="header"></param>
		public APPHeader (APPHeader header)
		{
			// Copies the two values; later changes to either header do not affect the other.
			ProtocolVersion = header.ProtocolVersion;
			ProtocolInfo = header.ProtocolInfo;
		}

		/// <summary>
		/// Serialize to XML document
		/// </summary>
		/// <param name="protocolVersion">Provider protocol version (assumed to be always identifical to SDK protocol version</param>
		/// <param name="document">the XML document to write to</param>
		/// <param name="docNode">the XML document sub-node, to be replaced with the serialized node form</param>
		/// <returns>the serialized XML node</returns>
		public XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			// Version is written before info, matching the documented layout; the header is
			// appended to docNode as its last child.
			System.Xml.XmlElement headerElem = document.CreateElement(APPConsts.XML_KEY_HEADER);
			// write protocol version
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, APPConsts.XML_KEY_PROTOCOL_VERSION, ProtocolVersion, headerElem);
			// write protocol info
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, APPConsts.XML_KEY_PROTOCOL_INFO, ProtocolInfo, headerElem);
			// write the element to the message
			docNode.AppendChild(headerElem);
			// return the message
			return headerElem;
		}
		/// <summary>
		/// Load Message from XML document, expected format:
		/// <Header>
		///		<ProtocolVersion>...</ProtocolVersion>
		///		<ProtocolInfo>...</ProtocolInfo>
		/// </Header>
		/// </summary>
		/// <param name="protocolVersion">Provider protocol version (assumed to be always identifical to SDK protocol version</param>
		/// <param name="document">the XML document to load from</param>
		/// <param name="docNode">the XML document sub-node, specifying the element to parse</param>
		/// <returns>the parsed XML node</returns>
		public XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
		{
			XmlNodeList			   headerChildrenNodes	    = null;
			ArrayList              list					= null;
			XmlNode				   headerNode				= null;
			
			// Only direct children of docNode are searched; a missing or repeated Header is a
			// protocol error.
			list = XMLUtiles.GetChildElementsByTagName(docNode, APPConsts.XML_KEY_HEADER);
			if (list == null || list.Count != 1)
			{
				throw new APPProtocolInvalidXMLException(APPConsts.XML_KEY_HEADER, String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", APPConsts.XML_KEY_HEADER), -1, -1);
			}				
			headerNode = (XmlNode)list[0];

			headerChildrenNodes	    = headerNode.ChildNodes;

			if(headerChildrenNodes != null)
			{
				for (int i=0; i<headerChildrenNodes.Count; i++)
				{
					XmlNode headerChildNode  = headerChildrenNodes[i];
					if(headerChildNode.NodeType == XmlNodeType.Element)
					{				
						string childTagName      = headerChildNode.Name;
						// load protocol version 
						if (String.Compare(childTagName.ToLower(), APPConsts.XML_KEY_PROTOCOL_VERSION.ToLower(), true) == 0)
						{
							ProtocolVersion = AppProviderProtocolXMLUtils.loadXMLValueInt(headerChildNode);
						}

						// load protocol info
						else if (String.Compare(childTagName.ToLower(), APPConsts.XML_KEY_PROTOCOL_INFO.ToLower(), true) == 0)
						{
							// If a tag repeats, the last occurrence wins.
							ProtocolInfo  = AppProviderProtocolXMLUtils.loadXMLValueInt(headerChildNode);
						}						
					}
				}
			}
			// The protocolVersion argument is not used when parsing; the values come only from the
			// XML.
			return headerNode;
		}
	}
}
