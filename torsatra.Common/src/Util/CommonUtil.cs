using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace torsatra.Common.Util
{
    public static class CommonUtil
    {
        /// <summary>
        /// Converts a value to T. null and DBNull give "" for string and default(T) otherwise; a
        /// value that does not convert also gives default(T). For bool, a number other than 0
        /// counts as true.
        /// </summary>
        public static T GetObjTranNull<T>(object obj)
        {
            if (obj == null || obj is DBNull)
            {
                return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            }
            if (obj is T)
            {
                return (T)obj;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(bool) && obj is string && int.TryParse((string)obj, out int number))
                {
                    return (T)(object)(number != 0);
                }
                return (T)Convert.ChangeType(obj, type);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, compared without regard to case; newValue is
        /// inserted as written. A null source is returned as is.
        /// </summary>
        public static string IgnoreCaseReplace(string source, string oldValue, string newValue)
        {
            if (source == null || string.IsNullOrEmpty(oldValue))
            {
                return source;
            }
            return Regex.Replace(source, Regex.Escape(oldValue), m => newValue ?? "", RegexOptions.IgnoreCase);
        }

        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
