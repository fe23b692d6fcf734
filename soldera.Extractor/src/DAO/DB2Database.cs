using System.Data.Common;
using SOLDERA.DAC.DAO;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// IBM DB2 through the ADO.NET provider registered under the invariant name below (IBM's
    /// client installs it); where it is not installed, opening the session throws.
    /// </summary>
    public class DB2Database : AbstractDatabase
    {
        public const string ProviderInvariantName = "IBM.Data.DB2";

        protected override SqlSession CreateSqlSession()
        {
            return new SqlSession(() =>
            {
                var connection = DbProviderFactories.GetFactory(ProviderInvariantName).CreateConnection();
                var builder = new DbConnectionStringBuilder();
                builder["Server"] = GetSetting("HOST") + (string.IsNullOrEmpty(GetSetting("PORT")) ? "" : ":" + GetSetting("PORT"));
                builder["Database"] = GetSetting("CATALOG");
                builder["UID"] = GetSetting("USER");
                builder["PWD"] = GetSetting("PASSWORD");
                connection.ConnectionString = builder.ConnectionString;
                return connection;
            });
        }
    }
}
