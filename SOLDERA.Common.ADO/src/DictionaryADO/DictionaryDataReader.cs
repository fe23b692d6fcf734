/*
 * Serves rows to ADO.NET callers in one of two ways. It either reads them from a supplied array of
 * string dictionaries or, when only column names are given, makes each value from the column name
 * followed by the current row number. Both constructors go through Instance, which stores the rows
 * and builds the name-to-ordinal map from the first dictionary's key order. Read advances a
 * one-based row counter and asks NextResult whether that row exists. The indexers then pick the
 * row or build the generated value, and the typed getters convert that string with invariant
 * culture. DictionaryDataReaderEnumerator walks the fields of the current row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Data.Common;
using System.Linq;

namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryDataReader : DbDataReader
    {
        /// <summary>
        /// In generated mode this holds a single dictionary mapping each column name to itself;
        /// otherwise it holds one dictionary per row. Names, ordinals and FieldCount all come from
        /// readerCxt[0].
        /// </summary>
        private Dictionary<string, string>[] readerCxt;
        private Dictionary<string, int> ordinalMap;

        void Instance(Dictionary<string, string>[] readerCxt)
        {
            this.readerCxt = readerCxt;
            // Create Ordinal Mapping
            int ordinal = 0;
            // Ordinals follow the first dictionary's enumeration order, the same order ElementAt
            // uses in the indexers and GetName; an empty array throws IndexOutOfRangeException
            // here.
            ordinalMap = this.readerCxt[0].ToDictionary(i => i.Key, i => ordinal++);
        }

        public DictionaryDataReader(Dictionary<string, string>[] readerCxt)
        {
            Instance(readerCxt);
        }

        /// <summary>
        /// Zero until the first Read, then one-based.
        /// </summary>
        private int row = 0;
        private DictionaryReaderConfig readerConfig;
        public DictionaryDataReader(string[] columns, DictionaryReaderConfig readerConfig)
        {
            this.readerConfig = readerConfig;
            // ToDictionary throws ArgumentException on a repeated column name, as in "Name, Name".
            Instance(new Dictionary<string, string>[] {
                columns.ToDictionary(i=>i, i=>i)
            });
        }

        public override object this[int i]
        {
            get
            {
                // Any reader holding exactly one dictionary takes this branch, including one built
                // from a one-row array; for example, column "Name" on row 2 yields "Name2".
                if (this.readerCxt.Length == 1)
                {
                    var kv = this.readerCxt[0].ElementAt(i);
                    return kv.Value + this.row.ToString();
                }
                // Read has already incremented the row counter, so row N is readerCxt[N - 1].
                return this.readerCxt[this.row - 1].ElementAt(i).Value;
            }
        }

        public override object this[string name]
        {
            get
            {
                if (this.readerCxt.Length == 1)
                {
                    // Generates by name in the same way; an unknown name throws
                    // KeyNotFoundException.
                    return this.readerCxt[0][name] + this.row.ToString();
                }
                return this.readerCxt[this.row - 1][name];
            }
        }

        public override int Depth
        {
            get
            {
                return 0;
            }
        }

        private bool closed = false;
        public override bool IsClosed
        {
            get
            {
                return this.closed;
            }
        }

        public override int RecordsAffected
        {
            get
            {
                return -1;
            }
        }

        public override int FieldCount
        {
            get
            {
                return this.readerCxt[0].Count;
            }
        }

        public override bool HasRows
        {
            get
            {
                return true;
            }
        }

        public override void Close()
        {
            this.closed = true;
        }

        public override bool GetBoolean(int i)
        {
            return Convert.ToBoolean(this[i], CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int i)
        {
            return Convert.ToByte(this[i], CultureInfo.InvariantCulture);
        }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetBytes Not Implemented");
        }

        public override char GetChar(int i)
        {
            return Convert.ToChar(this[i], CultureInfo.InvariantCulture);
        }

        public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException("GetChars Not Implemented");
        }

        public override string GetDataTypeName(int i)
        {
            // Every value is a string, so this returns "String", and GetFieldType returns the
            // string type.
            return this[i].GetType().Name;
        }

        public override DateTime GetDateTime(int i)
        {
            // The typed getters parse the stored text, so generated values such as "Name1" make
            // them throw FormatException.
            return Convert.ToDateTime(this[i], CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int i)
        {
            return Convert.ToDecimal(this[i], CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int i)
        {
            return Convert.ToDouble(this[i], CultureInfo.InvariantCulture);
        }

        public override Type GetFieldType(int i)
        {
            return this[i].GetType();
        }

        public override float GetFloat(int i)
        {
            return Convert.ToSingle(this[i], CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int i)
        {
            // The cast to string holds for every value, and Guid.Parse throws on text that is not
            // a GUID.
            return Guid.Parse((string)this[i]);
        }

        public override short GetInt16(int i)
        {
            return Convert.ToInt16(this[i], CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int i)
        {
            return Convert.ToInt32(this[i], CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int i)
        {
            return Convert.ToInt64(this[i], CultureInfo.InvariantCulture);
        }

        public override string GetName(int i)
        {
            // Names come from the first dictionary in both modes, in the same order that
            // GetOrdinal uses.
            return this.readerCxt[0].ElementAt(i).Key;
        }

        public override int GetOrdinal(string name)
        {
            return ordinalMap[name];
        }

        public override DataTable GetSchemaTable()
        {
            return null;
        }

        public override string GetString(int i)
        {
            string value = (string)this[i];
            // readerConfig is set only by the column-list constructor, so lower-casing applies
            // only to generated readers whose connection has ValueInLowerCase=1.
            if (readerConfig != null && readerConfig.ValueInLowerCase)
            {
                value = value.ToLower();
            }
            return value;
        }

        public override object GetValue(int i)
        {
            return this[i];
        }

        public override int GetValues(object[] values)
        {
            throw new NotImplementedException("GetValues Not Implemented");
        }

        public override bool IsDBNull(int i)
        {
            // No value is ever reported as null.
            return false;
        }

        public override bool NextResult()
        {
            if (this.readerCxt.Length == 1)
            {
                // With RowGeneratingSize 3, Read returns true for rows 1, 2 and 3 and false on the
                // fourth call; this branch reads readerConfig, which only the column-list
                // constructor sets.
                return this.row <= readerConfig.RowGeneratingSize;
            }
            // With 2 row dictionaries, Read returns true for rows 1 and 2 and false for row 3.
            return this.row <= this.readerCxt.Length;
        }

        public override bool Read()
        {
            // Incrementing before the check is why the indexers subtract one to reach the current
            // row.
            this.row++;
            return this.NextResult();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DictionaryDataReaderEnumerator(this);
        }

    }

    /// <summary>
    /// Enumerates the field values of the reader's current row by ordinal, not the rows themselves,
    /// and Reset returns to the position before the first field.
    /// </summary>
    public class DictionaryDataReaderEnumerator : IEnumerator
    {
        private DictionaryDataReader reader;
        private int index = -1;

        public DictionaryDataReaderEnumerator(DictionaryDataReader reader)
        {
            this.reader = reader;
        }

        public object Current
        {
            get
            {
                // Reading Current before the first MoveNext passes index -1 to the indexer, which
                // throws.
                return this.reader[index];
            }
        }

        public bool MoveNext()
        {
            this.index++;
            return this.index < this.reader.FieldCount;
        }

        public void Reset()
        {
            this.index = -1;
        }
    }
}
