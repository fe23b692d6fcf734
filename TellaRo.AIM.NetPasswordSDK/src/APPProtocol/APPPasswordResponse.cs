/*
 * Carries a password reply as a message element: the password, an alternate password, an integer
 * flags value, a property table and a change-in-process flag. WriteToXML lets APPResponseBase
 * write its ResponseBase node first and nests a PasswordResponse element inside that node.
 * LoadFromXML reverses this: the base returns the ResponseBase node, and this class then requires
 * exactly one PasswordResponse child beneath it. GetAttribute and SetAttribute expose the same
 * five values by name and hand any other name to APPResponseBase, so one name-based interface
 * covers both layers.
 */
using System;
using System.Collections;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Summary description for APPPasswordResponse.
	/// </summary>
	internal class APPPasswordResponse : APPResponseBase
	{
		//-----------------------------------------------------------------
		// Data Members
		//-----------------------------------------------------------------
		public static String m_MessageElementType = "PasswordResponse";
		/// <summary>
		/// Both constructors build this table case-insensitive, but LoadFromXML replaces it with
		/// whatever table loadXMLValueHashtable returns when a PassProps element is present.
		/// </summary>
		protected System.Collections.Hashtable	m_PasswordProperties;
		protected bool m_PasswordChangeInProcess;
		protected String m_PasswordContent = "";
		protected String m_AltPasswordContent = "";
		/// <summary>
		/// Stays -1 until a Flags value is loaded, passed to the constructor or set through
		/// SetAttribute.
		/// </summary>
		protected int m_PasswordFlags = -1;

		//-----------------------------------------------------------------
		// Construction
		//-----------------------------------------------------------------
		public APPPasswordResponse()
		{
			PasswordContent = "";
			AlternatePasswordContent = "";
			PasswordFlags = -1;
			// Keys match without regard to case, so "Address" and "address" name one entry.
			PasswordProperties = new System.Collections.Hashtable(new System.Collections.CaseInsensitiveHashCodeProvider(),new System.Collections.CaseInsensitiveComparer());
			m_PasswordChangeInProcess = false; 
		}

		/// <summary>
		/// The entries of newProperties are copied into a case-insensitive property table.
		/// </summary>
		public APPPasswordResponse(int newResponseID,String newPasswordContent, String newAltPassContent,int newPasswordFlags,Hashtable newProperties,bool newPasswordChangeInProcess):base(newResponseID)
		{
			PasswordContent = newPasswordContent;
			AlternatePasswordContent = newAltPassContent;
			PasswordFlags = newPasswordFlags;
			PasswordProperties = new System.Collections.Hashtable(new System.Collections.CaseInsensitiveHashCodeProvider(),new System.Collections.CaseInsensitiveComparer());
			// A null newProperties leaves the table empty. Entries are copied one by one through
			// the indexer, so keys that differ only by case collapse into one entry that holds the
			// last value enumerated.
			if(newProperties != null)
				foreach(DictionaryEntry entry in newProperties)
					PasswordProperties[entry.Key] = entry.Value;
			m_PasswordChangeInProcess = newPasswordChangeInProcess; 
		}
		//-----------------------------------------------------------------
		// Implementation
		//-----------------------------------------------------------------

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
			System.Xml.XmlNodeList xmlNodesList = null;
			System.Xml.XmlNode newNode = null;
			//Call Base Class to get base class data
			arrNewNodesList = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion,document,docNode),"PasswordResponse");
			//Check number of PasswordResponse Nodes
			if( (arrNewNodesList == null) || (arrNewNodesList.Count != 1) )
				throw new APPProtocolInvalidXMLException(m_MessageElementType,string.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once","PasswordResponse"),-1,-1);            

			// Get the newNode that holds all password data
			newNode = (XmlNode)arrNewNodesList[0];
			
			// Loop on all child nodes and parse them
			xmlNodesList = newNode.ChildNodes;
			if(xmlNodesList != null)
			{
				for(int i =0;i < xmlNodesList.Count;i=i+1)
				{
					System.Xml.XmlNode tmpNode = xmlNodesList[i];
					// Text, whitespace and comment children are skipped, because only element
					// children carry values.
					if(tmpNode.NodeType == System.Xml.XmlNodeType.Element)
					{
						// These are separate ifs rather than else-ifs, so each element is tested
						// against every name. An element whose name matches none of the five is
						// ignored, and a repeated element overwrites the earlier value.
						if(0 == String.Compare(tmpNode.Name.ToLower(),"Password".ToLower(),true))
							PasswordContent = AppProviderProtocolXMLUtils.loadXMLValueString(tmpNode);
						if(0 == String.Compare(tmpNode.Name.ToLower(),"Flags".ToLower(),true))
							PasswordFlags = AppProviderProtocolXMLUtils.loadXMLValueInt(tmpNode);
						if(0 == String.Compare(tmpNode.Name.ToLower(),"AlterPassword".ToLower(),true))
							AlternatePasswordContent = AppProviderProtocolXMLUtils.loadXMLValueString(tmpNode);
						// This replaces the table built in the constructor rather than merging
						// into it.
						if(0 == String.Compare(tmpNode.Name.ToLower(),"PassProps".ToLower(),true))
							PasswordProperties = AppProviderProtocolXMLUtils.loadXMLValueHashtable(tmpNode);
						if(0 == String.Compare(tmpNode.Name.ToLower(),"PasswordChangeInProcess".ToLower(),true))
							m_PasswordChangeInProcess = AppProviderProtocolXMLUtils.loadXMLValueBool(tmpNode);
					}
				}
			}


			// Returns the PasswordResponse element, the same node that WriteToXML returns.
			return newNode;

		}
	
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
		public override System.Xml.XmlNode WriteToXML(int protocolVersion,System.Xml.XmlDocument document,System.Xml.XmlNode docNode)
		{
			// The base writes the ResponseBase element and returns it. PasswordResponse must be
			// nested under that node, because LoadFromXML looks for it only among the ResponseBase
			// node's children.
			System.Xml.XmlNode respNode = base.WriteToXML(protocolVersion,document,docNode);
			System.Xml.XmlNode newNode = document.CreateElement("PasswordResponse");
					
			// The keys are written in a fixed order, but LoadFromXML matches them by name, so
			// their order does not matter when reading.
			AppProviderProtocolXMLUtils.writeXMLKeyString(document,"Password",PasswordContent,newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document,"Flags",PasswordFlags,newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document,"AlterPassword",AlternatePasswordContent,newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyHashtable(document,"PassProps",PasswordProperties,newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyBool(document,"PasswordChangeInProcess",m_PasswordChangeInProcess,newNode);

			
			// The element is attached only after all five keys are in place, so the finished
			// subtree joins the document in one step.
			respNode.AppendChild(newNode);
			
			return newNode;
		}


		//-----------------------------------------------------------------
		// Method: PasswordContent
		//-----------------------------------------------------------------
		// Get the PasswordContent member
		//-----------------------------------------------------------------
		protected String PasswordContent
		{
			get{ return m_PasswordContent;}
			set { m_PasswordContent = value;}
		}
		//-----------------------------------------------------------------
		// Method: AlternatePasswordContent
		//-----------------------------------------------------------------
		// Get the AltPasswordContent member
		//-----------------------------------------------------------------
		protected String AlternatePasswordContent
		{
			get{ return m_AltPasswordContent;}
			set {m_AltPasswordContent = value;}
		}
		//-----------------------------------------------------------------
		// Method: PasswordProperties
		//-----------------------------------------------------------------
		// Get the PasswordProperties member
		//-----------------------------------------------------------------
		public System.Collections.Hashtable PasswordProperties
		{
			// The getter returns the live table, so callers that change it change this response.
			get { return m_PasswordProperties;}
			set { m_PasswordProperties = value; }
		}


		//-----------------------------------------------------------------
		// Method: PasswordFlags
		//-----------------------------------------------------------------
		// Get the m_PasswordFlags member
		//-----------------------------------------------------------------
		protected int PasswordFlags
		{
			get {return m_PasswordFlags; }
			set { m_PasswordFlags = value; }
		}

		public override string MessageElementType
		{
			get{return m_MessageElementType;}
		}
		/// <summary>
		/// Returns a one-element list that holds the value, as a string for every branch here.
		/// Names not handled here fall through to APPResponseBase, which accepts only ResponseID
		/// and throws for anything else.
		/// </summary>
		public override ArrayList GetAttribute(string attrName)
		{
			// Retrieve variable according to the input name
			ArrayList retVal = new ArrayList();
			String attCategory = "";
			String attSubAttr = "";

			// Parse the given attribute name, in order to seperate between 
			// the category and sub attributes.
			// For example, GuidNewValues[123-123-123] will result in 
			// attCategory = GuidNewValues
			// attSubAttr = 123-123-123
			ArrayList arPreparedAttributeName = APPMessageElement.PrepareAttributeName(attrName);
			attCategory = arPreparedAttributeName[0].ToString();
			attSubAttr = arPreparedAttributeName[1].ToString();

			if(0 == String.Compare(attCategory.ToLower(),"Password".ToLower(),true))
			{
				retVal.Add(PasswordContent);
			}
			else if(0 == String.Compare(attCategory.ToLower(),"AlterPassword".ToLower(),true))
			{
				retVal.Add(AlternatePasswordContent);
			}
			else if(0 == String.Compare(attCategory.ToLower(),"Flags".ToLower(),true))
			{
				// Flags comes back as its decimal text, for example "-1" when nothing has set it.
				retVal.Add(PasswordFlags.ToString());
			}
			else if(0 == String.Compare(attCategory.ToLower(),"PassProps".ToLower(),true))
			{
				// PassProps needs a sub-key. A missing sub-key and a sub-key not found in the
				// table both throw the same PDKPR008E exception, with ToString() of this object as
				// the element name.
				if(attSubAttr.Length != 0)
				{
					if(true == APPMessageElement.IsHashtableContainsKey(PasswordProperties, attSubAttr))
					{
						retVal.Add(APPMessageElement.GetHashtableValue(PasswordProperties,attSubAttr).ToString());
					}
					else
					{
						throw new APPProtocolInvalidAttributeNameException(ToString(),string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName),-1,-1);
					}
				}
				else
				{
					throw new APPProtocolInvalidAttributeNameException(ToString(),string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName),-1,-1);
				}
			}
			else if(0 == String.Compare(attCategory.ToLower(),"PasswordChangeInProcess".ToLower(),true))
			{
				// Boolean.ToString gives "True" or "False".
				retVal.Add(m_PasswordChangeInProcess.ToString());
			}
			else
				retVal = base.GetAttribute (attrName);
			return retVal;
		}
		/// <summary>
		/// Values are parsed according to the attribute's category. FormatException from the parses
		/// here, or from the base call, is rewrapped below as PDKPR009E with both the value and the
		/// name.
		/// </summary>
		public override void SetAttribute(string attrName,string attrValue)
		{
			// Set member variable according to the input name
			String attCategory = "";
			String attSubAttr = "";

			// Parse the given attribute name, in order to seperate between 
			// the category and sub attributes.
			// For example, GuidNewValues[123-123-123] will result in 
			// attCategory = GuidNewValues
			// attSubAttr = 123-123-123
			try
			{
				ArrayList arPreparedAttributeName = APPMessageElement.PrepareAttributeName(attrName);
				attCategory = arPreparedAttributeName[0].ToString();
				attSubAttr = arPreparedAttributeName[1].ToString();
				
				if(0 == String.Compare(attCategory.ToLower(),"Password".ToLower(),true))
				{
					PasswordContent = attrValue;
				}
				else if(0 == String.Compare(attCategory.ToLower(),"AlterPassword".ToLower(),true))
				{
					AlternatePasswordContent = attrValue;
				}
				else if(0 == String.Compare(attCategory.ToLower(),"Flags".ToLower(),true))
				{
					// Int32.Parse throws FormatException for non-numeric text, which the catch
					// below handles. Text outside the int range raises OverflowException, which
					// passes through unwrapped.
					PasswordFlags = Int32.Parse(attrValue);
				}
				else if(0 == String.Compare(attCategory.ToLower(),"PassProps".ToLower(),true))
				{
					if(attSubAttr.Length != 0)
					{
						// Hashtable.Add throws ArgumentException when the key is already present,
						// and this method does not catch it. With the constructor's table, a key
						// already present in a different case counts as a duplicate.
						PasswordProperties.Add(attSubAttr,attrValue);
					}
					else
					{
						throw new APPProtocolInvalidAttributeNameException(ToString(),string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName),-1,-1);
					}
				}
				else if(0 == String.Compare(attCategory.ToLower(),"PasswordChangeInProcess".ToLower(),true))
				{
					// Boolean.Parse accepts "true" or "false" in any case and throws
					// FormatException for other text.
					m_PasswordChangeInProcess = Boolean.Parse(attrValue);
				}
				else
				{
					// the requested attrName was not found so set as base attrName
					base.SetAttribute(attrName, attrValue);
				}
			}
			catch(System.FormatException formatExp)
			{
				// Both the invalid value and the full attribute name go into the PDKPR009E
				// message.
				throw new APPProtocolInvalidAttributeValueException(formatExp,string.Format("PDKPR009E The value [{0}] is invalid for the attribute [{1}]",attrValue,attrName),-1,1);
			}
		}
	}
}
