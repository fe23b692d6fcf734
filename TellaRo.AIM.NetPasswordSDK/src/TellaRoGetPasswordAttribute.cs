/*
 * Marker attribute, applied at most once per assembly and not inherited.
 */
using System;

namespace TellaRo.AIM.NetPasswordSDK
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public class TellaRoGetPasswordAttribute : Attribute
	{
		public TellaRoGetPasswordAttribute()
		{
		}
	}
}
