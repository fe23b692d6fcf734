/*
 * Reads a text source one line at a time and decodes each line into an FTRow with the supplied
 * FTFormatter, by default skipping lines whose cells are all null or empty. This object owns the
 * reader: Dispose disposes it, even when it was passed into the constructor.
 */
using System;
using System.IO;

namespace torsatra.Common.IO
{
    /// <summary>
    /// 一个简化 CSV File reader.
    /// 
    /// 你可以用 FTFormatter 的 Decode 实现它。
    /// </summary>
    public class FTReader: IDisposable
    {
        private TextReader m_textReader;

        private FTFormatter m_ftFormatter;

        private bool m_ignoreEmptyRow = true;

        public FTReader(string fileName, FTFormatter ftFormatter)
        {
            m_textReader = new StreamReader(fileName);
            m_ftFormatter = ftFormatter;
        }

        public FTReader(TextReader textReader, FTFormatter ftFormatter)
        {
            m_textReader = textReader;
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

        /// <summary>
        /// 读取一个 Row 到 ftRow.
        /// </summary>
        public FTRow ReadRow()
        {
            string text = null;
            FTRow ftRow = null;
            // Keeps reading while skipping is on and the decoded row is empty; at end of input it
            // returns null, even if some empty lines were skipped first.
            do
            {
                text = m_textReader.ReadLine();
                if (text == null)
                {
                    return null;
                }
                ftRow = m_ftFormatter.Decode(text);
            } while (IgnoreEmptyRow && FTRow.IsNullOrEmpty(ftRow));
            return ftRow;
        }

        public void Dispose()
        {
            if (m_textReader != null)
            {
                m_textReader.Dispose();
				m_textReader = null;
            }
            // After Dispose both fields are null, so ReadRow cannot be used again.
            m_ftFormatter = null;
        }
    }
}
