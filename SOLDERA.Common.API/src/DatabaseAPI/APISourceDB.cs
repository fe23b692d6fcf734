/*
 * Describes a database data source on top of DataSourceAPI: the parsed Connection, the raw
 * configuration XML and a database type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLDERA.Common.API.APIStack;
using torsatra.Common;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Model;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace SOLDERA.Common.API.DatabaseAPI
{
    [Serializable]
    public class APISourceDB : DataSourceAPI
    {
        public APISourceDB()
        {
            this.DataBaseType = "";
        }

        public Connection Connection { get; set; }

        /// <summary>
        /// Returns a clone of Connection whose Settings drop "Command Timeout" in any letter case.
        /// The filter builds a new dictionary rather than removing from the existing one.
        /// Connection must be set, or this throws NullReferenceException.
        /// </summary>
        public Connection DBConnection
        {
            get
            {
                var excludes = new List<string> { "Command Timeout" };
                var newConnection = (Connection)this.Connection.Clone();
                newConnection.Settings = newConnection.Settings
                    .Where(i => !excludes.Any(exclude => exclude.Equals(i.Key, StringComparison.OrdinalIgnoreCase)))
                    .ToDictionary(i => i.Key, i => i.Value);
                return newConnection;
            }
        }
        public String ConfigContentRestAuth_Xml { get; set; }

        /// <summary>
        /// Hides the base CreateEmpty and returns an enabled source (IsEnableApi 1) whose text
        /// fields are empty strings, not null.
        /// </summary>
        new public static APISourceDB CreateEmpty()
        {
            return new APISourceDB()
            {
                IsEnableApi = 1,
                Url = "",
                Username = "",
                Pwd = "",
                ConfigContentRestAuth_Xml = ""
            };
        }

    }
}
