/*
 * Singleton provider factory for the dictionary-backed provider, returning a new
 * DictionaryConnection or DictionaryCommand on each call; other members keep DbProviderFactory's
 * defaults.
 */
using System.Data.Common;

namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryDbProviderFactory : DbProviderFactory
    {
        public static readonly DictionaryDbProviderFactory Instance = new DictionaryDbProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new DictionaryConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new DictionaryCommand();
        }
    }
}
