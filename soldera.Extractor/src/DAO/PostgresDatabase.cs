/*
 * Passes a case-insensitive copy of Settings, unchanged, to the shared session builder with the
 * POSTGRES type.
 */
using System.Collections.Generic;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// PostgreSQL through Npgsql.
    /// </summary>
    public class PostgresDatabase : AbstractDatabase
    {
        protected override SqlSession CreateSqlSession()
        {
            return CreateSqlSession(ConnectionType.POSTGRES, new Dictionary<string, string>(Settings, System.StringComparer.OrdinalIgnoreCase));
        }
    }
}
