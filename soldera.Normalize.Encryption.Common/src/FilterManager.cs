/*
 * Pairs chain setup, per table through InitFilterChain or through InitFilterChainDefault, with
 * Process, and repeats most of FilterConfigurationReader's table and field lookups with the same
 * signatures.
 */
using System;

namespace soldera.Normalize.Encryption.Common
{
    public interface FilterManager
    {
        void InitFilterChain(String table);
        Boolean CheckTable(String table);
        Boolean CheckField(String field, String table);
        String Process(String source);
        String IdentifyTable(String table);
        String IdentifyField(String field, String table);
        String[] GetAllTables(String id);
        String[] GetPrimaryKeys(String table);
        String[] GetAllFields(String table);       
        String[] GetCacheFields(String table);
        void InitFilterChainDefault();
    }
}
