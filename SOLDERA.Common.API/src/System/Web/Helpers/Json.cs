/*
 * Decodes JSON into dynamic ExpandoObject values with Newtonsoft.Json, and encodes objects back to
 * JSON.
 */
namespace System.Web.Helpers
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Dynamic;
    public static class Json
    {
        public static dynamic Decode(string value)
        {
            // A null or empty input decodes to null instead of throwing.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // The converter makes nested objects ExpandoObjects too, so callers can read members
            // dynamically, for example nConnection.Uri.
            var converter = new ExpandoObjectConverter();
            var dynJson = JsonConvert.DeserializeObject<ExpandoObject>(value, converter);
            return dynJson;
        }
        public static string Encode(object value)
        {
            var result = JsonConvert.SerializeObject(value);
            return result;
        }
    }
}
