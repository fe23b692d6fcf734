/*
 * Declares lookups over filter configuration keyed by table, field and id, returning yes/no
 * checks, single names and string arrays of filters, key paths, tables and fields; only the
 * contract is given here, so results on unknown input depend on each implementation.
 */
namespace soldera.Normalize.Encryption.Common
{
    public interface FilterConfigurationReader
    {
        bool CheckTable(string table);
        bool CheckField(string field, string table);
        string[] GetFilters(string table);
        string[] GetAllTables(string id);
        string GetEventID(string table);

        string GetGeneratorID(string id, string filter, string path);

        string[] GetFiltersById(string id);
        string GetGenerator(string id);
        string[] GetKeyPaths(string id, string filter);

        string IdentifyTable(string table);
        string IdentifyField(string field, string table);

        string[] GetPrimaryKeys(string table);
        string[] GetAllFields(string table);
        string[] GetCacheFields(string table);
    }
}
