using System;
using System.Xml;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// A part of a provider message that writes itself into, and reads itself from, the message
	/// XML.
	/// </summary>
	internal interface APPISerializable
	{
		XmlNode WriteToXML(int protocolVersion, XmlDocument document, XmlNode docNode);

		XmlNode LoadFromXML(int protocolVersion, XmlDocument document, XmlNode docNode);
	}
}
