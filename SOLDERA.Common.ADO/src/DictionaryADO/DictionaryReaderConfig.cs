/*
 * Carries the generated row count and the lower-casing flag from DictionaryCommand to
 * DictionaryDataReader, which reads them in NextResult and GetString.
 */
namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryReaderConfig
    {
        public int RowGeneratingSize { get; set; }
        public bool ValueInLowerCase { get; set; }
    }
}
