using System;
using System.Collections;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils.Exceptions;
using System.Runtime.CompilerServices;

namespace TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils
{
	/// <summary>
	/// class XMLUtiles.
	/// </summary>
	internal class XMLUtiles
	{
		/// <summary>
		/// Gets child elements.
		/// </summary>
		/// <param name="docNode">The doc nodeToFilter.</param>
		/// <param name="tagName">Name of the tag.</param>
		/// <returns></returns>
		public static ArrayList GetChildElementsByTagName(XmlNode docNode, string tagName)
		{
			// Only direct children are examined; a null docNode throws before any filtering, while
			// no children gives an empty list.
			XmlNodeList xmlChildNodes = docNode.ChildNodes;        
			ArrayList myReturnList = new ArrayList();
			if ( (xmlChildNodes != null) && (xmlChildNodes.Count != 0) )
			{
				int numOfChilds = xmlChildNodes.Count;            
				for (int i = 0; i < numOfChilds; i++ )
				{
					// The comparison ignores case, so "Item" and "ITEM" both match a tag name of
					// "item".
					if (String.Compare(xmlChildNodes.Item(i).Name.ToLower(), tagName.ToLower(), true) == 0)
					{
						myReturnList.Add(xmlChildNodes.Item(i));
					}
				}            
			}
			return myReturnList;
		}

		/// <summary>
		/// Gets child elements.
		/// </summary>
		/// <param name="docNode">The doc nodeToFilter.</param>
		/// <param name="includeTextNodes">Whether text nodes are included.</param>
		/// <returns></returns>
		public static ArrayList GetChildElements(XmlNode docNode, bool includeTextNodes)
		{
			XmlNodeList xmlChildNodes = docNode.ChildNodes;        
			ArrayList myReturnList = new ArrayList();
			if ( (xmlChildNodes != null) && (xmlChildNodes.Count != 0) )
			{
				int numOfChilds = xmlChildNodes.Count;            
				for (int i = 0; i < numOfChilds; i++ )
				{
					// Text children are kept only when includeTextNodes is true; every other node
					// type, including comments and whitespace nodes, is always kept.
					if ( (xmlChildNodes.Item(i).NodeType == XmlNodeType.Text) && (includeTextNodes == true) || (xmlChildNodes.Item(i).NodeType != XmlNodeType.Text))
					{
						myReturnList.Add(xmlChildNodes.Item(i));
					}
				}            
			}
			return myReturnList;
		}

		/// <summary>
		/// Creates the XML document.
		/// </summary>
		/// <param name="rootName">Name of the root.</param>
		/// <returns></returns>
		public static XmlDocument CreateXMLDocument(string rootName)
		{
			XmlDocument doc = null;

			try
			{
				doc = new XmlDocument();
			}
			catch (XMLUtilsException e)
			{				
				throw new XMLUtilsException(e, String.Format("CAUTL004E Failed to create xml document [{0}]", e.Reason));
			}

			// The root element is created by this document, so it can be appended without
			// importing.
			doc.AppendChild(doc.CreateElement(rootName));
			return doc;
		}

		/// <summary>
		/// Creates the empty XML document.
		/// </summary>
		/// <returns></returns>
		public static XmlDocument CreateEmptyXMLDocument()
		{
			XmlDocument doc = null;

			try
			{
				doc = new XmlDocument();
			}
			catch (XmlException xmlEx)
			{                             
				throw new XMLUtilsException(xmlEx, String.Format("CAUTL003E Failed to create empty xml document [{0}]", xmlEx.Message));
			}

			return doc;
		}		

		/// <summary>
		/// Writes the XML to string.
		/// </summary>
		/// <param name="doc">The doc.</param>
		/// <returns></returns>
		public static string WriteXMLToString(XmlDocument doc)
		{
			try
			{
				//Add declaration with encoding UTF-8.
				XmlDeclaration xmldecl;
				xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "no");
  
				XmlElement root = doc.DocumentElement;
				// The declaration goes before the root; with no root element, InsertBefore with a
				// null reference appends it at the end instead.
				if (doc.FirstChild is XmlDeclaration)
				{
					doc.ReplaceChild(xmldecl, doc.FirstChild);
				}
				else
				{
					doc.InsertBefore(xmldecl, root);
				}
			}			
			catch (Exception e)
			{				
				throw new XMLUtilsException(e, String.Format("CAUTL002E Failed to write xml document to string [{0}]", doc.OuterXml));
			}

			// An existing declaration is replaced, so writing the same document twice gives the
			// same string.
			return doc.OuterXml;
		}

		/// <summary>
		/// Loads the XML from string.
		/// </summary>
		/// <param name="str">The STR.</param>
		/// <returns></returns>
		public static XmlDocument LoadXMLFromString(string str)
		{
			XmlDocument doc = new XmlDocument();
			// Disabling the resolver keeps LoadXml from fetching external DTDs or entities while
			// parsing the incoming text.
			doc.XmlResolver = null;

			try
			{
				doc.LoadXml(str);
			}
			catch (Exception e)
			{			
				// The error message carries the full input text that failed to parse.
				throw new XMLUtilsException(e, String.Format("CAUTL001E Failed to load xml document from string [{0}]", str));
			}

			return doc;
		}
	}
}
