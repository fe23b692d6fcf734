/*
 * Builds and parses the outer protocol message: a Message root holding the header and a single
 * Elements node whose XML is encrypted with a caller-supplied salt. Writing serializes the header,
 * has each element write under Elements, then replaces that node's content with the encrypted text
 * of its outer XML. Loading reverses this: it decrypts the one Elements node, parses the result as
 * a fresh document and rebuilds each Element through the APPMessageElement factory. Both
 * directions must use the same salt.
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
	 * @version        1.0
	 * @since		   1.0
	 * <p>
	 * The <code>APPMessage</code> class represents a ApplicationProvider&lt;-&gt;PVWA message
	 * </p><p>
	 * Revision History:<BR>
	 */
	internal class APPMessage
	{
		//Class Fields ---------------------
		protected APPHeader m_messageHeader;
		/// <summary>
		/// Elements are kept in send order. Loading appends without clearing, so reusing an
		/// instance adds to what is already there.
		/// </summary>
		protected ArrayList m_messageElementsArray;


		//Class Methods --------------------

		/**
		 * Constructor
		 */

		public APPMessage()
		{
			ElementsList = new ArrayList();
			MessageHeader = new APPHeader();
		}


		/// <summary>
		/// The header is written with -1 as its version, while each element receives the header's
		/// ProtocolVersion.
		/// </summary>
		public string WriteMessageToXMLStr(string stRandomSalt)
		{
			XmlDocument document = XMLUtiles.CreateXMLDocument("Message");
			XmlElement root = document.DocumentElement;

			//arrange
			MessageHeader.WriteToXML(-1, document, root);

			//arrange
			XmlElement elemNode = document.CreateElement("Elements");
			int curProtocolVersion = MessageHeader.ProtocolVersion;
			int lElementsCount = ElementsList.Count;
			for (int curElementsCount = 0; curElementsCount < lElementsCount; curElementsCount++)
			{
				((APPMessageElement) (ElementsList[curElementsCount])).WriteToXML(curProtocolVersion, document, elemNode);
			}

			// The whole Elements node is encrypted, tag included. RemoveAll then drops its
			// children, so only the ciphertext remains as its text.
			string encryptedMessage = AppProviderProtocolEncryptionUtils.EncryptMessage(elemNode.OuterXml, stRandomSalt);
			elemNode.RemoveAll();
			elemNode.InnerText = encryptedMessage;

			root.AppendChild(elemNode);

			return XMLUtiles.WriteXMLToString(document);
		}


		public void LoadMessageFromXMLStr(string xmlStr, string stRandomSalt)
		{
			XmlDocument document = XMLUtiles.LoadXMLFromString(xmlStr);
			XmlNode root = document.DocumentElement;

			MessageHeader.LoadFromXML(-1, document, root);
			XmlNodeList messageElements = document.GetElementsByTagName("Elements");
			if ((null == messageElements) || (1 != messageElements.Count))
			{
				throw new APPProtocolInvalidXMLException("Message", String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "Elements"), -1, -1);
			}

			// Read after the header is loaded, so elements are parsed with the version the header
			// carried.
			int protocolVersion = MessageHeader.ProtocolVersion;

			//arrange
			String sub_xml = AppProviderProtocolEncryptionUtils.DecryptMessage(messageElements[0].InnerText, stRandomSalt);
			// The decrypted text is a document in its own right, with Elements as its root, so it
			// is parsed and searched again.
			document = XMLUtiles.LoadXMLFromString(sub_xml);
			messageElements = document.GetElementsByTagName("Elements");

			XmlNode elemNode = messageElements[0];

			if ((null == messageElements) || (1 != messageElements.Count))
			{
				throw new APPProtocolInvalidXMLException("Message", String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "Elements"), -1, -1);
			}

			//arrange
			ArrayList subNodeValues = XMLUtiles.GetChildElementsByTagName(elemNode, "Element");

			// An unknown ElementType throws from the factory partway through, leaving the elements
			// already loaded in ElementsList.
			if (null != subNodeValues)
			{
				int lSubElementsCount = subNodeValues.Count;
				for (int curSubElementsCount = 0; curSubElementsCount < lSubElementsCount; curSubElementsCount++)
				{
					APPMessageElement elem = createAndLoadMessageElementFromXml(protocolVersion, document, (XmlNode) subNodeValues[curSubElementsCount]);

					ElementsList.Add(elem);
				}
			}
		}


		#region Properties Accessor Methods

		/**
		 * The message header containing all the atributes sent with the message
		 */

		public APPHeader MessageHeader
		{
			get { return m_messageHeader; }
			set { m_messageHeader = value; }
		}

		/**
		 * The message elements sent
		 */

		public ArrayList ElementsList
		{
			get { return m_messageElementsArray; }
			set { m_messageElementsArray = value; }
		}

		#endregion


		public XmlNodeList GetMessageElements(XmlDocument document)
		{
			XmlNodeList xmlNodeList = document.GetElementsByTagName("*");
			return xmlNodeList;
		}

		/// <summary>
		/// The type is read first because the subclass to construct depends on it. The new instance
		/// then parses the same node.
		/// </summary>
		private APPMessageElement createAndLoadMessageElementFromXml(int protocolVersion, XmlDocument doc, XmlNode node)
		{
			string messageElementType = APPMessageElement.ExtractElementTypeFromXML(doc, node);
			APPMessageElement elemNode = APPMessageElement.CreateMessageElement(messageElementType);
			elemNode.LoadFromXML(protocolVersion, doc, node);
			return elemNode;
		}


		public void addMessageElement(APPMessageElement element)
		{
			ElementsList.Add(element);
		}
	} //APPMessage
} //TellaRo.AIM.NetPasswordSDK.APPProtocol
