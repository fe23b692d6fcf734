/*
 * Serves reads from CSV files instead of a server. ExecuteReader loads the whole file named by the
 * trimmed SQL text into a DataTable, using the header row as column names, and returns a reader
 * over it; the write methods throw NotSupportedException. The session's DictionaryConnection
 * points at the same folder.
 */
using System;
using System.Data;
using System.IO;
using SOLDERA.Common.ADO.DictionaryADO;
using SOLDERA.DAC.DAO;
using torsatra.Common.IO;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// A folder of CSV files (the catalog, or the host when no catalog is set): a table's SQL
    /// names its file, whose first row gives the column names. Scripts cannot run on it.
    /// </summary>
    public class CSVDatabase : AbstractDatabase
    {
        protected override SqlSession CreateSqlSession()
        {
            return new SqlSession(() => new DictionaryConnection { ConnectionString = "Database=" + Folder });
        }

        string Folder
        {
            // An empty or missing catalog falls back to the host setting.
            get { return string.IsNullOrEmpty(GetSetting("CATALOG")) ? GetSetting("HOST") : GetSetting("CATALOG"); }
        }

        public override IDataReader ExecuteReader(string sql)
        {
            var table = new DataTable();
            var format = new FTFormatter { Delimiter = ",", TextQualifier = "\"" };
            // With neither setting, the path is just the trimmed SQL text, so it resolves against
            // the working directory.
            using (var reader = new FTReader(Path.Combine(Folder ?? "", sql.Trim()), format))
            {
                FTRow row = reader.ReadRow();
                if (row != null)
                    foreach (string name in row)
                        table.Columns.Add(name);
                while ((row = reader.ReadRow()) != null)
                {
                    var values = new object[table.Columns.Count];
                    // Fields past the header's count are dropped and missing ones stay null; a
                    // three-column header with a five-field row keeps the first three.
                    for (int i = 0; i < values.Length && i < row.Count; i++)
                        values[i] = row[i];
                    table.Rows.Add(values);
                }
            }
            return table.CreateDataReader();
        }

        public override int ExecuteNonQuery(string commandText)
        {
            throw new NotSupportedException("CSV source: " + commandText);
        }

        public override void ExecuteStoredProcedure(string procedureName)
        {
            throw new NotSupportedException("CSV source: " + procedureName);
        }
    }
}
