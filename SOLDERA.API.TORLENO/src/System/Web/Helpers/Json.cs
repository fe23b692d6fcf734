/*
 * Wraps Json.NET. Encode serializes any object. Decode turns text into an ExpandoObject, with
 * nested objects also as ExpandoObject, and turns empty text into null.
 */
using System.Web.Helpers;

namespace System.Web.Helpers
{
	public static class Json
	{
		public static object Decode(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			var dynamicStyle = new Newtonsoft.Json.Converters.ExpandoObjectConverter();
			var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(value, dynamicStyle);
			return obj;
		}
		public static string Encode(object value)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(value);
		}
	}
}
