/*
 * Turns typed values into child elements of a message node and back. Each writer builds its
 * element, fills it, appends it to the parent last and returns it, so callers can nest further
 * keys under it. Integers and booleans pass through the string writer as ToString text, which the
 * readers' Int32.Parse and Boolean.Parse take back. Tables and lists are read from the child
 * elements of the key's node. A stack trace key is written but has no reader here. Parse failures
 * of int and bool keys become APPProtocolInvalidXMLException naming the key.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using TellaRo.AIM.NetPasswordSDK.APPProtocol.Exceptions;
using TellaRo.AIM.NetPasswordSDK.NetCodeServices.XMLUtils;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol.Utils
{
	/// <summary>
	/// Writes and reads the keys of a message: a key is a child element named after it, holding
	/// its value as text; a table key holds one &lt;Name Value="..."/&gt; per entry, a list key
	/// one item element per value.
	/// </summary>
	internal class AppProviderProtocolXMLUtils
	{
		public static XmlNode writeXMLKeyString(XmlDocument document, string keyName, string keyValue, XmlNode parentNode)
		{
			XmlElement keyNode = document.CreateElement(keyName);
			// A null value is written as empty text, so reading the key back gives "" rather than
			// null.
			keyNode.InnerText = keyValue ?? "";
			parentNode.AppendChild(keyNode);
			return keyNode;
		}

		public static XmlNode writeXMLKeyInt(XmlDocument document, string keyName, int keyValue, XmlNode parentNode)
		{
			// For example, 30 is written as the text "30" and read back by loadXMLValueInt.
			return writeXMLKeyString(document, keyName, keyValue.ToString(), parentNode);
		}

		public static XmlNode writeXMLKeyBool(XmlDocument document, string keyName, bool keyValue, XmlNode parentNode)
		{
			// bool.ToString gives "True" or "False", which Boolean.Parse in loadXMLValueBool
			// accepts.
			return writeXMLKeyString(document, keyName, keyValue.ToString(), parentNode);
		}

		public static XmlNode writeXMLKeyHashtable(XmlDocument document, string keyName, Hashtable keyValue, XmlNode parentNode)
		{
			XmlElement keyNode = document.CreateElement(keyName);
			// Hashtable order is unspecified, so two writes of the same table can order their
			// entry elements differently. Each key becomes an element name, so a key that is not a
			// valid XML name makes CreateElement throw XmlException.
			foreach (DictionaryEntry entry in keyValue)
			{
				XmlElement entryNode = document.CreateElement(entry.Key.ToString());
				// Convert.ToString turns a null value into "", and a missing Value attribute also
				// reads back as "".
				entryNode.SetAttribute("Value", Convert.ToString(entry.Value));
				keyNode.AppendChild(entryNode);
			}
			parentNode.AppendChild(keyNode);
			return keyNode;
		}

		public static XmlNode writeXMLKeyList(XmlDocument document, string keyName, string itemName, ArrayList keyValue, XmlNode parentNode)
		{
			XmlElement keyNode = document.CreateElement(keyName);
			// Each item becomes one itemName child holding its text; a null item gives empty text.
			foreach (object item in keyValue)
			{
				writeXMLKeyString(document, itemName, Convert.ToString(item), keyNode);
			}
			parentNode.AppendChild(keyNode);
			return keyNode;
		}

		/// <summary>
		/// One StackFrame per frame: its level, method, whether the method's assembly carries
		/// TellaRoGetPasswordAttribute, and the module file. No stack gives an empty key.
		/// </summary>
		public static XmlNode writeXMLKeyStack(XmlDocument document, string keyName, StackTrace stack, XmlNode parentNode)
		{
			XmlElement keyNode = document.CreateElement(keyName);
			// The null check sits in the loop condition, so a null stack still appends an empty
			// key element.
			for (int level = 0; stack != null && level < stack.FrameCount; level++)
			{
				MethodBase method = stack.GetFrame(level).GetMethod();
				// Frames without a method are skipped, but level keeps counting, so written levels
				// stay frame indexes; if frame 1 has no method, the levels written are 0 and 2.
				if (method == null)
				{
					continue;
				}
				XmlElement frameNode = document.CreateElement(APPConsts.XML_KEY_FRAME);
				writeXMLKeyInt(document, APPConsts.XML_KEY_FRAME_LEVEL, level, frameNode);
				writeXMLKeyString(document, APPConsts.XML_KEY_FRAME_METHOD, method.DeclaringType + "." + method.Name, frameNode);
				// IsDefined with inherit false looks at the attribute on the method's own
				// assembly.
				writeXMLKeyString(document, APPConsts.XML_KEY_FRAME_ATTR, method.Module.Assembly.IsDefined(typeof(TellaRoGetPasswordAttribute), false) ? APPConsts.ATTR_EXISTS : APPConsts.ATTR_NOT_EXISTS, frameNode);
				writeXMLKeyString(document, APPConsts.XML_KEY_FRAME_ASSEMBLY, method.Module.FullyQualifiedName, frameNode);
				keyNode.AppendChild(frameNode);
			}
			parentNode.AppendChild(keyNode);
			return keyNode;
		}

		public static string loadXMLValueString(XmlNode node)
		{
			// No parsing is done; an empty element gives "".
			return node.InnerText;
		}

		public static int loadXMLValueInt(XmlNode node)
		{
			try
			{
				// Only FormatException is turned into APPProtocolInvalidXMLException; text outside
				// the Int32 range, such as "3000000000", raises OverflowException unchanged.
				return Int32.Parse(node.InnerText);
			}
			catch (FormatException)
			{
				throw new APPProtocolInvalidXMLException(node.Name, String.Format("PDKPR006E The value [{0}] of XML key [{1}] is invalid", node.InnerText, node.Name), -1, -1);
			}
		}

		public static bool loadXMLValueBool(XmlNode node)
		{
			try
			{
				// Boolean.Parse accepts "true" or "FALSE" in any case, but "1" or "yes" fail.
				return Boolean.Parse(node.InnerText);
			}
			catch (FormatException)
			{
				throw new APPProtocolInvalidXMLException(node.Name, String.Format("PDKPR006E The value [{0}] of XML key [{1}] is invalid", node.InnerText, node.Name), -1, -1);
			}
		}

		/// <summary>
		/// The table compares keys without case.
		/// </summary>
		public static Hashtable loadXMLValueHashtable(XmlNode node)
		{
			// Because keys compare without case, entries named "User" and "user" share one slot,
			// and the later element overwrites the earlier.
			Hashtable table = new Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
			foreach (XmlNode entryNode in node.ChildNodes)
			{
				// Text, comment and whitespace nodes between entries are ignored.
				if (entryNode.NodeType == XmlNodeType.Element)
				{
					table[entryNode.Name] = ((XmlElement) entryNode).GetAttribute("Value");
				}
			}
			return table;
		}

		public static ArrayList loadXMLValueList(XmlNode node, string itemName)
		{
			ArrayList list = new ArrayList();
			foreach (XmlNode itemNode in XMLUtiles.GetChildElementsByTagName(node, itemName))
			{
				// Every value comes back as a string, whatever type the item had when written.
				list.Add(itemNode.InnerText);
			}
			return list;
		}
	}
}
