using System.Collections.Generic;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// Oracle through SOLDERA.DAC's direct connection string. The catalog is "SID=name" or
    /// "SERVICE_NAME=name" (as the Oracle panel and the -SID switch give it); a bare name is a
    /// service name.
    /// </summary>
    public class OracleDatabase : AbstractDatabase
    {
        protected override SqlSession CreateSqlSession()
        {
            var settings = new Dictionary<string, string>(Settings, System.StringComparer.OrdinalIgnoreCase);
            var catalog = GetSetting("CATALOG");
            if (!string.IsNullOrEmpty(catalog))
            {
                settings.Remove("CATALOG");
                var pair = catalog.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    settings[pair[0].Trim().ToUpper()] = pair[1].Trim();
                else
                    settings["SERVICE_NAME"] = catalog;
            }
            return CreateSqlSession(ConnectionType.Oracle, settings);
        }
    }
}
