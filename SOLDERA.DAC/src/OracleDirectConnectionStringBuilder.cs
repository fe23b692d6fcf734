/*
 * Fills an Oracle connection string template. Whichever of SID or SERVICE_NAME is supplied becomes
 * the ${SID_SERVICENAME} placeholder, and its value fills ${SID_SERVICENAME_VALUE}. That key is
 * then removed, and the rest is passed to the base builder.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace SOLDERA.DAC
{
    internal class OracleDirectConnectionStringBuilder : SOLDERAConnectionStringBuilder
    {
        public String SID { get; set; }
        public String Service_Name { get; set; }

        public OracleDirectConnectionStringBuilder() : base()
        {
    
        }

        public override void SetProperties(string connString, Dictionary<string, string> Properties)
        {
            String res = String.Copy(connString);
            // Copy with case-insensitive keys, so "sid" or "Sid" also match, and removals leave
            // the caller's dictionary untouched.
            Dictionary<String, String> properties = new Dictionary<string, string>(Properties, StringComparer.OrdinalIgnoreCase);
            String sidORservicename = String.Empty;
            if (properties.ContainsKey("SID"))
            {
                sidORservicename = "SID";
                this.SID = properties["SID"].ToString();
                res = res.Replace("${SID_SERVICENAME}", sidORservicename);
                res = res.Replace("${SID_SERVICENAME_VALUE}", this.SID);
                properties.Remove("SID");

            }

            // If SID was also given, its replacement already ran, so these placeholders are gone
            // and only Service_Name is recorded.
            if (properties.ContainsKey("SERVICE_NAME"))
            {
                sidORservicename = "SERVICE_NAME";
                this.Service_Name = properties["SERVICE_NAME"].ToString();
                res = res.Replace("${SID_SERVICENAME}", sidORservicename);
                res = res.Replace("${SID_SERVICENAME_VALUE}", this.Service_Name);
                properties.Remove("SERVICE_NAME");
            }


            base.SetProperties(res, properties);
        }

    }
}
