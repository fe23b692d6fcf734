/*
 * Presents the command's ordered list of AthenaExecDataReaders as one forward-only reader. The
 * constructor selects the first reader in the list. NextResult advances inside the current reader
 * and moves on when it is exhausted, Read calls NextResult until a reader returns a row, and the
 * column getters forward to the current reader. On each switch the previous reader is closed and
 * its debug and page-size settings are copied to the next with Pass, so settings on the first
 * reader carry through the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace SOLDERA.Common.ADO.AthenaADO
{
    /// <summary>
    /// Links a reader to its connection and command; MoveNextDataReader takes its list from
    /// Command.ExecDataReaders.
    /// </summary>
    public class AthenaReaderConfig
    {
        public AthenaConnection Connection { get; set; }
        public AthenaCommand Command { get; set; }
    }

    public class AthenaDataReader : DbDataReader
    {
        private AthenaReaderConfig readerConfig;
        /// <summary>
        /// Starts before the first reader; the constructor's first move makes it 0.
        /// </summary>
        private int currentDataReaderIndex = -1;
        private bool closed = false;
        /// <summary>
        /// Counts the NextResult steps that Read did not take back, for comparison with
        /// DEBUG_MaxReadCount.
        /// </summary>
        private int readCounter = 0;
        private AthenaExecDataReader currentDataReader;
        /// <summary>
        /// Once true it stays true, and no further reader is selected.
        /// </summary>
        private bool endOfDataReader = false;

        private void Instance(AthenaReaderConfig readerConfig)
        {
            this.readerConfig = readerConfig;
            // With an empty list this ends the reader at once and leaves currentDataReader null.
            this.MoveNextDataReader();
        }

        public AthenaDataReader(AthenaReaderConfig readerConfig)
        {
            this.Instance(readerConfig);
        }

        public AthenaReaderConfig ReaderConfig
        {
            get
            {
                return this.readerConfig;
            }
        }

        #region public properties

        public override object this[int i]
        {
            get
            {
                return this.currentDataReader[i];
            }
        }
        public override object this[string name]
        {
            get
            {
                return this.currentDataReader[name];
            }
        }
        public override int Depth
        {
            get
            {
                return 0;
            }
        }
        public override bool IsClosed
        {
            get
            {
                return this.closed;
            }
        }
        /// <summary>
        /// -1 follows the ADO.NET convention for statements that change no rows.
        /// </summary>
        public override int RecordsAffected
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Reflects only the current reader's columns.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                return this.currentDataReader.FieldCount;
            }
        }

        public override bool HasRows
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region public methods
        /// <summary>
        /// Steps through every remaining reader, closing each one as it is left and the last one at
        /// the end; a second Close does no further work.
        /// </summary>
        public override void Close()
        {
            while (!this.endOfDataReader) this.MoveNextDataReader();
            this.closed = true;
        }

        /// <summary>
        /// The message tells an empty ExecDataReaders list apart from any other reason no reader is
        /// current.
        /// </summary>
        void assertCurrentDataReader() {
            if (this.currentDataReader == null)
            {
                if (this.readerConfig.Command.ExecDataReaders.Count == 0) throw new Exception("no native reader is selected as zero items provided");
                throw new Exception("no native reader is selected as unknown reson");
            }
        }

        public override bool GetBoolean(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetBoolean(i);
        }

        public override byte GetByte(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetByte(i);
        }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public override char GetChar(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetChar(i);
        }

        public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public override string GetDataTypeName(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetDataTypeName(i);
        }

        public override DateTime GetDateTime(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetDateTime(i);
        }

        public override decimal GetDecimal(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetDecimal(i);
        }

        public override double GetDouble(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetDouble(i);
        }

        public override Type GetFieldType(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetFieldType(i);
        }

        public override float GetFloat(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetFloat(i);
        }

        public override Guid GetGuid(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetGuid(i);
        }

        public override Int16 GetInt16(int i)
        {
            return this.currentDataReader.GetInt16(i);
        }

        public override Int32 GetInt32(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetInt32(i);
        }

        public override Int64 GetInt64(int i)
        {
            return this.currentDataReader.GetInt64(i);
        }

        public override string GetName(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetName(i);
        }

        public override int GetOrdinal(string name)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetOrdinal(name);
        }

        public override DataTable GetSchemaTable()
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetSchemaTable();
        }

        public override string GetString(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetString(i);
        }

        public override object GetValue(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetValue(i);
        }

        public override int GetValues(object[] values)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.GetValues(values);
        }

        public override bool IsDBNull(int i)
        {
            this.assertCurrentDataReader();
            return this.currentDataReader.IsDBNull(i);
        }

        public override bool NextResult()
        {
            // After the last reader, returns false without touching any reader.
            if (this.endOfDataReader == true) return false;
            this.assertCurrentDataReader();
            // A DEBUG_NextResult hook on the current reader's config replaces all the logic below,
            // including switching and counting.
            if (this.currentDataReader.ReaderConfig.DEBUG_NextResult != null) return this.currentDataReader.ReaderConfig.DEBUG_NextResult(this.currentDataReader);

            // An exhausted reader is left for the next one, so one call can skip over several
            // exhausted readers.
            while (!this.currentDataReader.NextResult())
            {
                this.MoveNextDataReader();
                if (this.endOfDataReader == true) return false;
            }

            // A positive DEBUG_MaxReadCount caps the steps. With a limit of 2, the first two calls
            // raise readCounter to 1 and 2; the third sees 2 <= 2, closes everything and returns
            // false. Zero or less means no cap.
            if (0 < this.currentDataReader.ReaderConfig.DEBUG_MaxReadCount && this.currentDataReader.ReaderConfig.DEBUG_MaxReadCount <= this.readCounter)
            {
                this.Close();
                return false;
            }

            this.readCounter++;

            return true;
        }

        /// <summary>
        /// Read relies on NextResult to choose the reader, then reads from that reader. A reader
        /// whose last page comes back empty has no row, so NextResult moves on to the next one.
        /// </summary>
        public override bool Read()
        {
            while (this.NextResult())
            {
                this.assertCurrentDataReader();
                if (this.currentDataReader.Read()) return true;
                // The step gave no row, so the count taken in NextResult is returned; only steps
                // that yield rows count toward DEBUG_MaxReadCount.
                this.readCounter--;
            }
            return false;
        }

        public override IEnumerator GetEnumerator()
        {
            return new AthenaDataReaderEnumerator(this);
        }

        /// <summary>
        /// After the end it still refers to the last reader, which is already closed.
        /// </summary>
        public AthenaExecDataReader CurrentDataReader
        {
            get
            {
                return this.currentDataReader;
            }
        }

        #endregion
        /// <summary>
        /// Past the end it closes the current reader and sets endOfDataReader, but leaves the field
        /// pointing at that reader.
        /// </summary>
        private void MoveNextDataReader()
        {
            if (this.endOfDataReader) return;
            this.currentDataReaderIndex++;
            if (this.readerConfig.Command.ExecDataReaders.Count <= this.currentDataReaderIndex) this.endOfDataReader = true;

            if (this.endOfDataReader)
            {
                this.currentDataReader?.Close();
                return;
            }

            var old = this.currentDataReader;
            this.currentDataReader = this.readerConfig.Command.ExecDataReaders[this.currentDataReaderIndex];
            if (old != null) {
                old.Close();
                // The reader just left is closed, then its debug settings and MaxPageSize
                // overwrite those on the new reader's config.
                old.ReaderConfig.Pass(this.currentDataReader.ReaderConfig);
                }
        }
    }
}
