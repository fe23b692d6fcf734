/*
 * Singleton provider factory handing out new Athena connections and commands; a connection still
 * needs ConnectionString set before Open.
 */
using System.Data.Common;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaDbProviderFactory : DbProviderFactory
    {
        public static readonly AthenaDbProviderFactory Instance = new AthenaDbProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new AthenaConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new AthenaCommand();
        }
    }
}
