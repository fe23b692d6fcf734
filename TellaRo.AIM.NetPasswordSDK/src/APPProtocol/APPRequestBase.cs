/*
 * Abstract base for request messages. It holds a case-insensitive table of application descriptors
 * plus an SDK type, a connection timeout, a request UUID, an optional call stack and a send-hash
 * switch. WriteToXML lets the base element write first and then builds a RequestBase element under
 * it. LoadFromXML expects exactly one RequestBase child of the node the base returns and reads
 * four of its keys back. Subclasses reach the descriptors through AppID, CredFilePath,
 * CredFileHash, AddPropertyToHash and getApplicationDescriptor, while GetAttribute and
 * SetAttribute expose part of the state by name.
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
	/// Summary description for APPRequestBase.
	/// </summary>
	
	internal abstract class APPRequestBase : APPMessageElement
	{

		//-----------------------------------------------------------------
		// Data Members
		//-----------------------------------------------------------------
		protected System.Collections.Hashtable	m_ApplicationDescriptors;
		/// <summary>
		/// Both constructors set this to true, and it is cleared only by SetAttribute with
		/// DontSendHash set to "True". Neither WriteToXML nor LoadFromXML carries it.
		/// </summary>
		protected bool m_bSendHash = true;
		/// <summary>
		/// SetAttribute compares this name with the whole attribute name, ignoring case.
		/// </summary>
		protected const String DONT_SEND_HASH = "DontSendHash";
		/// <summary>
		/// Both constructors set 4, and LoadFromXML overwrites it with any SdkType value in the
		/// XML.
		/// </summary>
		protected int m_SDKType;
		/// <summary>
		/// Null unless AppStackTrace is assigned. WriteToXML writes it as AppCallStack, but
		/// LoadFromXML does not read it back.
		/// </summary>
		protected System.Diagnostics.StackTrace m_StackTrace;
		/// <summary>
		/// The default constructor sets -1; otherwise it holds the timeout passed in, loaded from
		/// XML or set by name.
		/// </summary>
		protected int m_iConnectionTimeout;
		/// <summary>
		/// Starts as an empty string until a constructor, LoadFromXML, RequestUUID or SetAttribute
		/// replaces it.
		/// </summary>
		protected string m_stRequestUuid = "";

		//-----------------------------------------------------------------
		// Construction
		//-----------------------------------------------------------------
		public APPRequestBase()
		{
			// Descriptor keys match without regard to case, which lets lookups such as AppID
			// ignore how the caller cased the key.
			ApplicationDescriptors = new System.Collections.Hashtable(new System.Collections.CaseInsensitiveHashCodeProvider(),new System.Collections.CaseInsensitiveComparer());
			m_bSendHash = true;
			m_SDKType = 4;
			m_StackTrace = null;
			m_iConnectionTimeout = -1;
		}
		public APPRequestBase(int timeout, System.Collections.Hashtable applicationDescriptors, String newRequestUUID)
		{
			// The Hashtable copy constructor puts the caller's entries into a new case-insensitive
			// table, so later changes to the caller's table are not seen here. A null
			// applicationDescriptors makes that constructor throw ArgumentNullException.
			ApplicationDescriptors = new System.Collections.Hashtable(applicationDescriptors, new System.Collections.CaseInsensitiveHashCodeProvider(), new System.Collections.CaseInsensitiveComparer());
			m_bSendHash = true;
			m_SDKType = 4;
			m_StackTrace = null;
			m_iConnectionTimeout = timeout;
			m_stRequestUuid = newRequestUUID;
		}



		//-----------------------------------------------------------------
		// Implementation
		//-----------------------------------------------------------------
		
		//-----------------------------------------------------------------
		// Method: WriteToXML
		//-----------------------------------------------------------------
		// Write to XML node
		//-----------------------------------------------------------------
		// Parameters:
		/// <param name="document">XML Document</param> 
		/// <param name="docNode">XML Node</param> 
		/// Returns :System.xml.XmlNode

		//-----------------------------------------------------------------
		public override System.Xml.XmlNode WriteToXML(int protocolVersion,System.Xml.XmlDocument document,System.Xml.XmlNode docNode)
		{
			// The element node returned by the base receives the RequestBase child built below.
			System.Xml.XmlNode elemNode = base.WriteToXML(protocolVersion,document,docNode);

			// Create new node 
			System.Xml.XmlNode newNode = document.CreateElement("RequestBase");
			// All descriptors go out under one AppDescs key, and LoadFromXML reads them back as a
			// single table.
			AppProviderProtocolXMLUtils.writeXMLKeyHashtable(document, "AppDescs", ApplicationDescriptors, newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, "SdkType", m_SDKType, newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyInt(document, "ConnectionTimeout", m_iConnectionTimeout, newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyString(document, "UUID", m_stRequestUuid, newNode);
			AppProviderProtocolXMLUtils.writeXMLKeyStack(document, "AppCallStack",m_StackTrace,newNode);

			// add the newNode to the current node
			elemNode.AppendChild(newNode);
			// elemNode is appended to docNode only after RequestBase is attached to it.
			docNode.AppendChild(elemNode);
			
			// Returns the RequestBase node rather than elemNode, so a subclass adds its own
			// element inside RequestBase.
			return newNode;	
		}
		//-----------------------------------------------------------------
		// Method: LoadFromXML
		//-----------------------------------------------------------------
		// Load XML node
		//-----------------------------------------------------------------
		// Parameters: 
		/// <param name="protocolVersion">Integer </param> 
		/// <param name="document">XML Document</param> 
		/// <param name="docNode">Node</param> 
		/// Returns :System.xml.XmlNode

		//-----------------------------------------------------------------
		public override System.Xml.XmlNode LoadFromXML(int protocolVersion,System.Xml.XmlDocument document,System.Xml.XmlNode docNode)
		{
			ArrayList arrNewNodesList = null;
			System.Xml.XmlNode baseNode = null;
			System.Xml.XmlNodeList xmlNodesList = null;

			//Call Base Class to get base class data
			arrNewNodesList = XMLUtiles.GetChildElementsByTagName(base.LoadFromXML(protocolVersion,document,docNode),"RequestBase");
			//Check number of RequestBase Nodes
			if( (arrNewNodesList == null) || (arrNewNodesList.Count != 1) )
				throw new APPProtocolInvalidXMLException("RequestBase",string.Format("PDKPR003E Expected XML key [{0}] does not exist or exists more than once","RequestBase"),-1,-1);            

			// Get the baseNode that holds all base data
			baseNode = (XmlNode)arrNewNodesList[0];
			
			// Loop on all child nodes and parse them
			xmlNodesList = baseNode.ChildNodes;
			if(xmlNodesList != null)
			{
				for(int i =0;i < xmlNodesList.Count;i=i+1)
				{
					System.Xml.XmlNode tmpNode = xmlNodesList[i];
					if(tmpNode.NodeType == System.Xml.XmlNodeType.Element) 
					{
						String keyName = tmpNode.Name;
						// Unlike the response classes, these checks are else-ifs that compare the
						// raw element name ignoring case. SendHash and AppCallStack are not read
						// back, so after loading m_bSendHash and m_StackTrace keep the values they
						// already had.
						if(0 == String.Compare(keyName,"AppDescs",true))
						{
							// Replaces the constructor's table with the loaded one rather than
							// merging into it.
							ApplicationDescriptors = AppProviderProtocolXMLUtils.loadXMLValueHashtable(tmpNode);
						}
						else if(0 == String.Compare(keyName,"SdkType",true))						
						{
							m_SDKType = AppProviderProtocolXMLUtils.loadXMLValueInt(tmpNode);
						}
						else if(0 == String.Compare(keyName,"ConnectionTimeout",true))						
						{
							m_iConnectionTimeout = AppProviderProtocolXMLUtils.loadXMLValueInt(tmpNode);
						}
						else if(0 == String.Compare(keyName,"UUID",true))						
						{
							m_stRequestUuid = AppProviderProtocolXMLUtils.loadXMLValueString(tmpNode);
						}
					}
				}
			}

			// Returns the RequestBase node so the subclass can look for its own element beneath
			// it.
			return baseNode;			
		
		}
        
		//-----------------------------------------------------------------
		// Method: AddPropertyToHash
		//-----------------------------------------------------------------
		// Add a property to the AppProps Collection
		//-----------------------------------------------------------------
		// Parameters:
		/// <param name="key">Hash key</param> 
		/// <param name="value">Hash value</param> 
		//-----------------------------------------------------------------
		protected void AddPropertyToHash(String key, String value)
		{
			// An existing key keeps its first value, and a repeated key is dropped without error,
			// unlike SetAttribute with AppDescs, which replaces the value. When the table is null
			// nothing is added.
			if(ApplicationDescriptors != null)
				if(!ApplicationDescriptors.Contains(key))
					ApplicationDescriptors.Add(key,value);
		}
		
		//-----------------------------------------------------------------
		// Method: ApplicationDescriptors
		//-----------------------------------------------------------------
		// Get the m_ApplicationDescriptors member
		//-----------------------------------------------------------------
		protected System.Collections.Hashtable ApplicationDescriptors
		{
			get{ return m_ApplicationDescriptors;}
			set { m_ApplicationDescriptors = value;}
		}

		//-----------------------------------------------------------------
		// Method: getApplicationDescriptor
		//-----------------------------------------------------------------
		// Get Application descriptor - used for code refactoring 
		//-----------------------------------------------------------------
		// Parameters: 
		/// <param name="key">Key</param> 
		/// Returns: string

		//-----------------------------------------------------------------
		public string getApplicationDescriptor(string key)
		{
			// A null table and a missing key give the same PDKPR007E exception.
			if (ApplicationDescriptors == null)
				throw new APPDescriptorNotExistsException("RequestBase",String.Format("PDKPR007E Application descriptor [{0}] does not exist",key),-1,-1);
		
			// The Hashtable indexer yields null for a missing key, so an absent key and a key
			// stored with a null value both throw below.
			object o = ApplicationDescriptors[key];	
			if (o == null)
				throw new APPDescriptorNotExistsException("RequestBase",String.Format("PDKPR007E Application descriptor [{0}] does not exist",key),-1,-1);
			else 
				return o.ToString();

				
		}


		//-----------------------------------------------------------------
		// Method: AppID
		//-----------------------------------------------------------------
		// Get Application descriptor - used for code refactoring 
		//-----------------------------------------------------------------
		// Returns: string

		//-----------------------------------------------------------------
		protected String AppID
		{
			get
			{
				// Returns "" only when the table itself is null. A missing AppID key gives null,
				// and a stored value that is not a string makes the cast throw
				// InvalidCastException.
				String retAppID = "";
				if(ApplicationDescriptors != null)
					retAppID = (String)ApplicationDescriptors["AppID"];
				return retAppID;
			}
		}

		//-----------------------------------------------------------------
		// Method: CredFilePath
		//-----------------------------------------------------------------
		// Get Application descriptor - used for code refactoring 
		//-----------------------------------------------------------------
		// Returns: string

		//-----------------------------------------------------------------
		protected String CredFilePath
		{
			get
			{
				// Follows the same rules as AppID: "" for a null table, null for a missing key.
				String retCredFilePath = "";
				if(ApplicationDescriptors != null)
					retCredFilePath = (String)ApplicationDescriptors["CredFilePath"];
				return retCredFilePath;
			}
		}

		//-----------------------------------------------------------------
		// Method: CredFileHash
		//-----------------------------------------------------------------
		// Get Application descriptor - used for code refactoring 
		//-----------------------------------------------------------------
		// Returns: string

		//-----------------------------------------------------------------
		protected String CredFileHash
		{
			get
			{
				// Follows the same rules as AppID: "" for a null table, null for a missing key.
				String retCredFileHash = "";
				if(ApplicationDescriptors != null)
				retCredFileHash = (String)ApplicationDescriptors["CredFileHash"];
				return retCredFileHash;
			}
		}

		//-----------------------------------------------------------------
		// Method: SendHash
		//-----------------------------------------------------------------
		// Get/Set m_bSendHash member variable
		//-----------------------------------------------------------------

		//-----------------------------------------------------------------
		public bool SendHash
		{
			get
			{return m_bSendHash;}
			set
			{m_bSendHash = value;}
		}

		//-----------------------------------------------------------------
		// Method: AppStackTrace
		//-----------------------------------------------------------------
		// Set m_StackTrace member variable
		//-----------------------------------------------------------------

		//-----------------------------------------------------------------
		public System.Diagnostics.StackTrace AppStackTrace
		{
			// The property is write-only, and WriteToXML is the only reader of the stored trace.
			set
			{m_StackTrace = value;}
		}
	
		/// <summary>
		/// Get and Set the value of the iConnectionTimeout variable. 
		/// </summary>
		public int ConnectionTimeout
		{
			get
			{return m_iConnectionTimeout;}
			set
			{m_iConnectionTimeout = value;}
		}

			/// <summary>
		/// Get and Set Request UUID.
		/// </summary>
		public String RequestUUID
		{
			get
			{return m_stRequestUuid;}
			set
			{m_stRequestUuid = value;}
		}
		
		//-----------------------------------------------------------------
		// Method: SetAttribute
		//-----------------------------------------------------------------
		/// <summary>
		/// Sets the value of a given Attribute name.
		/// </summary>
		/// <param name="attrName">Attribute name</param> 
		/// <param name="attrValue">Attribute value</param> 
		/// <returns></returns>

		//-----------------------------------------------------------------
		public override void SetAttribute(string attrName,string attrValue)
		{
			// Each matching branch sets bSuccess. Any name left unmatched ends in a single
			// PDKPR008E throw at the end, with errorStr filled by the branch that failed.
			bool bSuccess = false;
			string errorStr = "";
			String category = "";
			String subAttr = "";

			// Parse the given attribute name, in order to seperate between 
			// the category and sub attributes.
			// For example, GuidNewValues[123-123-123] will result in 
			// category = GuidNewValues
			// subAttr = 123-123-123
			ArrayList arPreparedAttributeName =APPMessageElement.PrepareAttributeName(attrName);
			category = arPreparedAttributeName[0].ToString();
			subAttr = arPreparedAttributeName[1].ToString();
			
			// Only AppDescs is matched on the category. The three checks below compare the whole
			// attrName, so those names must be given without a bracketed part.
			if(0 == String.Compare(category, "AppDescs", true))
			{
				if(subAttr.Length != 0)
				{
					bSuccess = true;
					// Removing the key first turns this into a replace, because Add alone throws
					// on an existing key.
					if (ApplicationDescriptors.ContainsKey(subAttr))
					{
						ApplicationDescriptors.Remove(subAttr);
					}
					ApplicationDescriptors.Add(subAttr,attrValue);
				}
				else 
				{
					errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
				}
			}
			else if(0 == String.Compare(attrName, DONT_SEND_HASH,true))
			{
				bSuccess = true;
				// Only "True", in any case, clears the flag. Any other value still counts as
				// success and leaves m_bSendHash as it was.
				if(0 == String.Compare(attrValue,"True", true))
				{
					m_bSendHash = false;
				}
			}
			else if(0 == String.Compare(attrName, "ConnectionTimeout",true))
			{
				bSuccess = true;
				// A non-numeric value surfaces as the FormatException from Int32.Parse, which this
				// method does not wrap.
				m_iConnectionTimeout = Int32.Parse(attrValue);
			}
			else if(0 == String.Compare(attrName, "UUID",true))
			{
				bSuccess = true;
				m_stRequestUuid = attrValue;
			}
			else
			{
				errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
			}
			
			// If the requested Attribute name was not found
			if(!bSuccess)
			{
				throw new APPProtocolInvalidAttributeNameException("RequestBase",errorStr,-1,-1);
			}
		}

		//-----------------------------------------------------------------
		// Method: GetAttribute
		//-----------------------------------------------------------------
		/// <summary>
		/// Returns the value of a given Attribute name.
		/// </summary>
		/// <param name="attrName">Attribute name</param> 
		/// <returns>Atrribute[s] value</returns>
		//-----------------------------------------------------------------
		public override ArrayList GetAttribute(string attrName)
		{
			ArrayList retVal = new ArrayList();
			bool bSuccess = false;
			string errorStr = "";
			String category = "";
			String subAttr = "";
			
			ArrayList arPreparedAttributeName = APPMessageElement.PrepareAttributeName(attrName);
			category = arPreparedAttributeName[0].ToString();
			subAttr = arPreparedAttributeName[1].ToString();

			if( 0 == String.Compare( category, "AppDescs", true))
			{
				if(subAttr.Length != 0)
				{
					// When the name splits into AppDescs and the sub-key AppID, the lookup uses
					// "appid". That lookup still finds an entry stored as "AppID" while the table
					// is the case-insensitive one built by the constructors.
					if (ApplicationDescriptors.ContainsKey(subAttr.ToLower()) == true)
					{
						bSuccess = true;
						retVal.Add(ApplicationDescriptors[subAttr.ToLower()].ToString()); 
					}
					else 
					{
						errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
					}
				}
				else 
				{
					errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
				}
			}
			else if(0 == String.Compare(category, "ConnectionTimeout",true))
			{
				bSuccess = true;
				// Adds the boxed int, not its text, unlike the string values that the other
				// branches return.
				retVal.Add(m_iConnectionTimeout);
			}
			else if(0 == String.Compare(category, "UUID",true))
			{
				bSuccess = true;
				retVal.Add(m_stRequestUuid);
			}
			else
			{
				errorStr = string.Format("PDKPR008E Attribute name [{0}] does not exist",attrName);
			}

			// Unknown categories and missing AppDescs keys all end here with PDKPR008E.
			if(!bSuccess)
			{
				throw new APPProtocolInvalidAttributeNameException("RequestBase",errorStr,-1,-1);
			}
			return retVal;
		}

		/// <summary>
		/// Each concrete request supplies its own element type name.
		/// </summary>
		public override abstract string MessageElementType
		{
			get;
		}
	}
}
