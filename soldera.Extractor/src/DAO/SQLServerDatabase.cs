using System.Collections.Generic;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// SQL Server through System.Data.SqlClient. The port goes into the data source as
    /// "host,port"; with integrated security the user ID and password are left out.
    /// </summary>
    public class SQLServerDatabase : AbstractDatabase
    {
        /// <summary>
        /// Seconds; 0 keeps the provider's default.
        /// </summary>
        public int ConnectTimeout { get; set; }
        public string PersistSecurityInfo { get; set; }

        protected override SqlSession CreateSqlSession()
        {
            var settings = new Dictionary<string, string>(Settings, System.StringComparer.OrdinalIgnoreCase);
            var port = GetSetting("PORT");
            settings.Remove("PORT");
            if (!string.IsNullOrEmpty(port) && port != "0" && !(GetSetting("HOST") ?? "").Contains(","))
                settings["HOST"] = GetSetting("HOST") + "," + port;
            if (IntegratedSecurity)
            {
                settings.Remove("USER");
                settings.Remove("PASSWORD");
                settings["Integrated Security"] = "True";
            }
            if (ConnectTimeout > 0)
                settings["Connect Timeout"] = ConnectTimeout.ToString();
            if (!string.IsNullOrEmpty(PersistSecurityInfo))
                settings["Persist Security Info"] = PersistSecurityInfo;
            return CreateSqlSession(ConnectionType.Sql_Server, settings);
        }
    }
}
