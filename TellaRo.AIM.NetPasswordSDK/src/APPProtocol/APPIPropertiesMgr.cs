using System;
using System.Collections;

namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	/// <summary>
	/// Access to a message element's attributes by name ("Elem.Attr" for sub-attributes).
	/// </summary>
	internal interface APPIPropertiesMgr
	{
		ArrayList GetAttribute(string attrName);

		void SetAttribute(string attrName, string attrValue);
	}
}
