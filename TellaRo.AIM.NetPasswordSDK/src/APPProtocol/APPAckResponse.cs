using System;
using System.Xml;
using System.Collections;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
    /// <summary>
    /// Summary description for APPAckResponse.
    /// </summary>
    internal class APPAckResponse : APPResponseBase 
    {
        #region Construction
        /// <summary>
        /// First-stage constructor
        /// </summary>
        public APPAckResponse()
        {
        }

        /// <summary>
        /// Second-stage constructor
        /// </summary>
        public APPAckResponse(int responseId):
            base(responseId)
        {
        }
        #endregion Construction

        #region Implementation of APPISerializable

        #region LoadFromXML

        /// <summary>
        /// Load Message from XML document, expected format:
        /// <Element ElementType="AckResponse">
        ///     <AckResponse />
        /// </Element>
        /// </summary>
        /// <param name="protocolVersion">Provider protocol version (assumed to be always identifical to SDK protocol version</param>
        /// <param name="document">the XML document to load from</param>
        /// <param name="docNode">the XML document sub-node, specifying the element to parse</param>
        /// <returns>the parsed XML node</returns>
        public override XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode)
        {
            XmlNode ackResponseNode         = null;

            // The base class parses the shared Element wrapper first and returns the node this
            // body is searched under; zero or several AckResponse children are both rejected.
            ArrayList list = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion, document, docNode), "AckResponse");
            if (list == null || list.Count != 1)
            {
                throw new APPProtocolInvalidXMLException(m_MessageElementType, String.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once", "AckResponse"), -1, -1);
            }

            // Exactly one match is guaranteed here, so index 0 is the only entry.
            ackResponseNode = (XmlNode)list[0];
            // An ack carries no fields: child elements are visited but nothing is read from them,
            // so extra tags are tolerated and ignored.
            XmlNodeList messageChildrenNodes    = ackResponseNode.ChildNodes;
            if (messageChildrenNodes != null)
            {
                // iteration through children nodes
                for (int i=0; i<messageChildrenNodes.Count; i++)
                {
                    XmlNode messageChildNode    = messageChildrenNodes[i];
                    // child node is of element type
                    if(messageChildNode.NodeType == XmlNodeType.Element)
                    {
                        string childTagName        = messageChildNode.Name;
                    }
                } // end of for (int i=0; < messageChildrenNodes.Count; i++)
            }

            // The inner AckResponse node is returned, not the Element wrapper, so callers continue
            // from the body.
            return ackResponseNode;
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
            // The base writes the Element wrapper and returns it; the empty AckResponse body must
            // be appended under it, not under docNode.
            XmlNode msgNode = base.WriteToXML(protocolVersion, document, docNode);
            XmlNode ackResponseNode = document.CreateElement("AckResponse");
            msgNode.AppendChild(ackResponseNode);			
            return ackResponseNode;
        }

        #endregion LoadFromXML

        #endregion

        #region Implementation of APPIMessage
        /// <summary>
        /// APPAckResponse message element type
        /// </summary>
        public static string m_MessageElementType = "AckResponse";
        /// <summary>
        /// APPAckResponse message element type
        /// </summary>
        public override string MessageElementType 
        {
            // Returns the static field, so reassigning m_MessageElementType changes the type for
            // every instance and for the exception text in LoadFromXML.
            get {return m_MessageElementType;}
        }
        #endregion Implementation of APPIMessage

        #region Public methods

        #region Atribute manipulation
        /// <summary>
        /// Gets value of class public Attribute by name
        /// </summary>
        /// <param name="attrName">Name of the attribute to get</param>
        /// <returns>ArrayList, containing attribute value. In case of expected but not present attribute, an empty list is returned</returns>
        public override ArrayList GetAttribute(string attrName)
        {
            ArrayList retList = new ArrayList();

            // An ack has no attributes of its own, so every name goes to the base class.
            return base.GetAttribute(attrName);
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
                base.SetAttribute(attrName, attrValue);
            }
            catch (FormatException e)
            {
                // Only FormatException is rewrapped as a protocol error; other exceptions from the
                // base propagate unchanged.
                throw new APPProtocolInvalidAttributeValueException(e, String.Format("PDKPR009E The value [{0}] is invalid for the attribute [{1}]", attrValue, attrName), -1, 1);
            }
        }
        #endregion Atribute manipulation
        #endregion Public methods
    }
}
