/*
 * Copies the settings ignoring case, adds Connect Timeout only when it is positive, and hands them
 * to the shared session builder with the Mysql type. Working on the copy keeps the timeout out of
 * Settings itself.
 */
using System.Collections.Generic;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// MySQL and MariaDB through MySqlConnector.
    /// </summary>
    public class MysqlDatabase : AbstractDatabase
    {
        /// <summary>
        /// Seconds; 0 keeps the provider's default.
        /// </summary>
        public int ConnectTimeout { get; set; }

        protected override SqlSession CreateSqlSession()
        {
            var settings = new Dictionary<string, string>(Settings, System.StringComparer.OrdinalIgnoreCase);
            if (ConnectTimeout > 0)
                settings["Connect Timeout"] = ConnectTimeout.ToString();
            return CreateSqlSession(ConnectionType.Mysql, settings);
        }
    }
}
