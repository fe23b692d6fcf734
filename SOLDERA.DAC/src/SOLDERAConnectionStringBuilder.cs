using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

namespace SOLDERA.DAC
{
    /// <summary>
    /// Builds a connection string from a template and connection settings: each ${KEY} placeholder
    /// takes the setting of that name, compared ignoring case; a setting with no placeholder is
    /// appended as an ordinary key=value pair. Placeholders with no setting stay in the string.
    /// </summary>
    public class SOLDERAConnectionStringBuilder
    {
        public String ConnectionString { get; protected set; }

        public SOLDERAConnectionStringBuilder()
        {
            ConnectionString = String.Empty;
        }

        public virtual void SetProperties(string connString, Dictionary<string, string> Properties)
        {
            String res = connString ?? String.Empty;
            StringBuilder extra = new StringBuilder();
            foreach (KeyValuePair<string, string> property in Properties)
            {
                Regex placeholder = new Regex(Regex.Escape("${" + property.Key + "}"), RegexOptions.IgnoreCase);
                if (placeholder.IsMatch(res))
                {
                    res = placeholder.Replace(res, m => property.Value);
                }
                else
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(extra, property.Key, property.Value);
                }
            }
            if (extra.Length > 0)
            {
                res = res.Length == 0 ? extra.ToString() : res.TrimEnd(';') + ";" + extra;
            }
            this.ConnectionString = res;
        }
    }
}
