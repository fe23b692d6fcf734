/*
 * Encodes FTRow values with a supplied FTFormatter and writes each one as a line to a TextWriter.
 * This object owns the TextWriter and disposes it, even when it was passed into the constructor.
 * Single rows follow IgnoreEmptyRow, while the list overload always drops empty rows and writes
 * the whole batch in one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace torsatra.Common.IO
{
    /// <summary>
    /// 相当于一个简化 CSVFileWriter
    /// </summary>
    public class FTWriter : IDisposable
    {
        private TextWriter m_textWriter;

        private FTFormatter m_ftFormatter;

        private bool m_ignoreEmptyRow = true;

        public FTWriter(string fileName, FTFormatter ftFormatter)
        {
            m_textWriter = new StreamWriter(fileName);
            m_ftFormatter = ftFormatter;
        }

        public FTWriter(TextWriter textWriter, FTFormatter ftFormatter)
        {
            m_textWriter = textWriter;
            m_ftFormatter = ftFormatter;
        }

        public bool IgnoreEmptyRow
        {
            get
            {
                return m_ignoreEmptyRow;
            }
            set
            {
                m_ignoreEmptyRow = value;
            }
        }

        public void WriteRow(IList<FTRow> ftRows)
        {
            if (IgnoreEmptyRow && ftRows == null) return;

            if (ftRows.Count <= 0) return;

            StringBuilder sb = new StringBuilder();
            // Rows are gathered into one string, each ending in Environment.NewLine, so the batch
            // reaches the TextWriter in a single Write.
            foreach (FTRow row in ftRows)
            {
                if (! FTRow.IsNullOrEmpty(row))
                {
                    sb.AppendLine(m_ftFormatter.Encode(row));
                }
            }
            m_textWriter.Write(sb.ToString());
            // Blocks the calling thread for 300 milliseconds after every non-empty list, even when
            // all its rows were skipped.
            Thread.Sleep(300);
        }

        public void WriteRow(FTRow ftRow)
        {
            // With skipping off, a null or empty row still writes a blank line, because Encode
            // returns an empty string.
            if (IgnoreEmptyRow && FTRow.IsNullOrEmpty(ftRow)) return;

            string value = m_ftFormatter.Encode(ftRow);
            m_textWriter.WriteLine(value);
        }

        public void WriteRow(string[] row)
        {
            FTRow ftRow = new FTRow();
            ftRow.AddRange(row);
            WriteRow(ftRow);
        }
        
        public virtual void Flush()
        {
            if (m_textWriter != null)
            {
                m_textWriter.Flush();
            }
        }

        public void Dispose()
        {
            if (m_textWriter != null)
            {
                m_textWriter.Dispose();
                m_textWriter = null;
            }
            m_ftFormatter = null;
        }
    }
}
