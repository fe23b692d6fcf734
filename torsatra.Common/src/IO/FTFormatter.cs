/*
 * Converts between one text line and an FTRow of string cells. Encode joins the cells with the
 * delimiter and, when a text qualifier is set, wraps each cell in it and doubles any qualifier
 * inside. Decode takes one of three paths: with no delimiter the whole line is one cell, with no
 * qualifier it is a plain split, and with a qualifier a small cell-by-cell scanner runs over the
 * line. The scanner methods share the current line, its length and a cursor through instance
 * fields, which D_UseTextQualifier resets on each call. Malformed qualified cells are still
 * accepted, and each one is counted in a warning counter that only ResetDecodeWarns clears.
 */
using System;

namespace torsatra.Common.IO
{
    /// <summary>
    /// 该类负责将记录 (FTRow) 编码(Encode)成格式化行(line， 一个 string )，
    /// 主体是 Encode 方法； 它的逆操作在类 FTReader 中的 ReadRow 方法。
    /// </summary>
    public class FTFormatter
    {
        /// <summary>
        /// Sentinel returned by D_CharAt past either end of the line. A char widened to int is
        /// never negative, so -1 cannot match a real character or the qualifier.
        /// </summary>
        private static readonly int EOL = -1;

        /// <summary>
        /// Null when no delimiter is set; Decode then returns the whole line as one cell, and
        /// Encode joins cells with nothing between them.
        /// </summary>
        private string m_delimiter;

        /// <summary>
        /// Specifies the character used to delimit two values.
        /// 
        /// Beware that the delimiter is a string and does not need to be a (textual) 
        /// character. Why a string instead of a char? Because some systems uses some
        /// multi-char delimiter!
        /// </summary>
        public string Delimiter
        {
            get
            {
                return m_delimiter;
            }
            set
            {
                // Null and empty both mean no delimiter, so the getter never returns an empty
                // string.
                if (string.IsNullOrEmpty(value))
                {
                    m_delimiter = null;
                }
                else
                {
                    // The comparison is against the qualifier as a one-character string, so only a
                    // single-character delimiter can clash with it; the TextQualifier setter makes
                    // the same check from the other side, so the two can be set in either order.
                    if (string.Equals(value, this.TextQualifier))
                        throw new ArgumentException("Bad format, delimiter equals text qualifier");
                    m_delimiter = value;
                }
            }
        }

        /// <summary>
        /// Only meaningful while m_useTextQualifier is true; turning the qualifier off leaves the
        /// old character here, but every read of it in this class sits behind that flag.
        /// </summary>
        private char m_textQualifier;
        private bool m_useTextQualifier;


        /// <summary>
        /// Gets or sets the text qualifier.
        /// 
        /// When the value is set to NULL, the inputed and outputted data is just given, there
        /// is not parsing to take the qualifiers in account.
        /// </summary>
        public string TextQualifier
        {
            get
            {
                if (m_useTextQualifier)
                    return char.ToString(m_textQualifier);
                return null;
            }
            set
            {
                // Empty or null turns qualifying off without clearing the stored character.
                if (string.IsNullOrEmpty(value))
                {
                    m_useTextQualifier = false;
                }
                else
                {
                    // The qualifier is kept as a char, so only one-character values are accepted
                    // and longer ones throw.
                    if (value.Length == 1)
                    {
                        if (string.Equals(value, this.Delimiter))
                            throw new ArgumentException("Bad format, delimiter equals text qualifier");
                        m_textQualifier = value[0];
                        m_useTextQualifier = true;
                    }
                    else
                    {
                        throw new ArgumentException("Bad text qualifier, text qualifier too long");
                    }
                }
            }
        }

        /// <summary>
        /// Incremented by D_CELL_TQ for each malformed qualified cell and never reset by Decode, so
        /// it accumulates across lines until ResetDecodeWarns is called.
        /// </summary>
        private int m_decodeWarns;

        /// <summary>
        /// 解码过程中，是否遇到不正常的格式。
        /// 
        /// 通常 Excel 保存的文件中如果某个单位格出现被封闭的情形是组合使用 
        /// Quotation mark 的情形，多以为稳妥，依旧视为单独的一个单元格。
        /// </summary>
        public bool DecodeWarning
        {
            get
            {
                return m_decodeWarns > 0;
            }
        }

        /// <summary>
        /// 遇到不正常格式的次数
        /// </summary>
        public int DecodeWarns
        {
            get
            {
                return m_decodeWarns;
            }
        }

        /// <summary>
        /// 重置遇到不正常格式的次数计数器
        /// </summary>
        public void ResetDecodeWarns()
        {
            m_decodeWarns = 0;
        }

        /// <summary>
        /// Transforms a formatted row in a generic row. 
        /// </summary>
        /// <param name="line">A formatted row.</param>
        /// <returns>the equivalent generic row.</returns>
        public FTRow Decode(string line)
        {
            FTRow ftRow = new FTRow();
            // A null line yields a row with no cells, while an empty line yields one empty cell on
            // every path below.
            if (line != null)
            {
                if (string.IsNullOrEmpty(this.Delimiter))
                {
                    ftRow.Add(line);
                    return ftRow;
                }
                else
                {
                    if (m_useTextQualifier)
                    {
                        D_UseTextQualifier(line, ftRow);
                    }
                    else
                    {
                        D_NonUseTextQualifier(line, this.Delimiter, ftRow);
                    }
                }
            }
            return ftRow;
        }

        /// <summary>
        /// Plain split with no quoting, where every delimiter ends a cell, so n delimiters give n +
        /// 1 cells; with "," the line a,,b gives a, empty, b, and the line a, gives a and an empty
        /// cell.
        /// </summary>
        private static void D_NonUseTextQualifier(string line, string delimiter, FTRow ftRow)
        {
            int delimiterLen = delimiter.Length;
            int curIndex = 0;

            while (true)
            {
                int delimiterIndex = line.IndexOf(delimiter, curIndex);
                if (delimiterIndex == -1)
                {
                    string value4 = line.Substring(curIndex);
                    ftRow.Add(value4);
                    break;
                }
                else
                {
                    string value3 = line.Substring(curIndex, delimiterIndex - curIndex);
                    ftRow.Add(value3);
                    // Step past the whole delimiter, which may be several characters long.
                    curIndex = delimiterIndex + delimiterLen;
                }
            }
        }

        /// <summary>
        /// Scanner state for the qualified path: the line, its length and a cursor that the D_
        /// methods advance.
        /// </summary>
        private string m_line;
        private int m_length;
        private int m_curIndex;

        /// <summary>
        /// Each D_CELL leaves the cursor either on the start of the next delimiter or at the line
        /// end, and D_DE then skips that delimiter. A trailing delimiter therefore yields a final
        /// empty cell: after D_DE the cursor equals the length, but D_CELL runs before EOL is
        /// checked again and reads an empty remainder.
        /// </summary>
        private void D_UseTextQualifier(string line, FTRow ftRow)
        {
            m_line = line;
            m_length = line.Length;
            m_curIndex = 0;

            D_CELL(ftRow);
            while (!D_IsEOL())
            {
                D_DE();
                D_CELL(ftRow);
            }
        }

        private static int D_CharAt(string s, int index)
        {
            if (index >= 0 && index < s.Length)
                return s[index];
            return EOL;
        }

        private bool D_IsEOL()
        {
            return m_curIndex >= m_length;
        }

        /// <summary>
        /// Relies on the cursor sitting on a delimiter, which both cell readers leave it on
        /// whenever the line has not ended.
        /// </summary>
        private void D_DE()
        {
            int delimeterLen = this.Delimiter.Length;
            m_curIndex += delimeterLen;
        }

        private void D_CELL(FTRow ftRow)
        {
            // A cell is qualified only when its very first character is the qualifier; a qualifier
            // later in the cell is kept as ordinary text by D_CELL_NTQ.
            int ch = D_CharAt(m_line, m_curIndex);
            if (ch == m_textQualifier)
            {
                D_CELL_TQ(ftRow);
            }
            else
            {
                D_CELL_NTQ(ftRow);
            }
        }

        private void D_CELL_NTQ(FTRow ftRow)
        {
            // Takes the raw text up to the next delimiter and leaves the cursor on that delimiter
            // for D_DE, or at the end when this was the last cell.
            int delimIndex = m_line.IndexOf(this.Delimiter, m_curIndex);
            if (delimIndex == -1)
            {
                string value = m_line.Substring(m_curIndex);
                ftRow.Add(value);
                m_curIndex = m_length;
            }
            else
            {
                string value = m_line.Substring(m_curIndex, delimIndex - m_curIndex);
                ftRow.Add(value);
                m_curIndex = delimIndex;
            }
        }

        /// <summary>
        /// Reads a cell that opens with the qualifier. Inside it, a doubled qualifier stands for
        /// one literal qualifier and delimiters are kept as text; a single qualifier closes the
        /// cell when the line end or a delimiter follows it. Any other text after a closing
        /// qualifier is appended and counted as a warning: with a double-quote qualifier and
        /// delimiter ",", the line "ab"c,d gives the cells abc and d plus one warning.
        /// </summary>
        private void D_CELL_TQ(FTRow ftRow)
        {
            int ch = D_CharAt(m_line, m_curIndex);
            System.Text.StringBuilder cellValue = new System.Text.StringBuilder();
            // Skip the opening qualifier, which is not part of the value.
            m_curIndex++;
            while (true)
            {
                ch = D_CharAt(m_line, m_curIndex);
                if (ch == EOL)
                {
                    // 读到行尾了，只见前情形。 注意：这时 curIdx == line.Length
                    // 如果用二维表格示例，就象是最后一个单元格的 closing quotation mark 丢失了
                    // 多以为稳妥，依旧视为单独的一个单元格。
                    m_decodeWarns++;
                    string value = cellValue.ToString();
                    ftRow.Add(value);
                    break;
                }
                else if (ch == m_textQualifier)  // Quotation mark
                {
                    // Look one character past this qualifier to tell a closing qualifier from an
                    // escaped pair.
                    int M_curIndex1 = m_curIndex + 1;
                    int ch1 = D_CharAt(m_line, M_curIndex1);
                    if (ch1 == EOL)
                    {
                        string value = cellValue.ToString();
                        ftRow.Add(value);
                        m_curIndex++;        // IS-EOL should be true
                        break;
                    }
                    else if (ch1 == m_textQualifier)
                    {
                        // Two qualifiers in a row become one in the value, reversing the doubling
                        // done by the private Encode.
                        cellValue.Append(m_textQualifier);
                        m_curIndex += 2;
                        continue;
                    }
                    else
                    {
                        // 不能想当然的认为 Quotation mark 之后
                        // 就是 delim.
                        int i = m_line.IndexOf(Delimiter, M_curIndex1);
                        // A delimiter right after the qualifier closes the cell normally, and the
                        // cursor moves onto that delimiter.
                        if (i == M_curIndex1)
                        {
                            string value = cellValue.ToString();
                            ftRow.Add(value);
                            m_curIndex++;
                            break;
                        }
                        else if (i == -1)
                        {
                            // No delimiter follows, so everything after the qualifier is appended
                            // and the qualifier itself is dropped; this cell ends the row.
                            m_decodeWarns++;
                            string s = m_line.Substring(M_curIndex1);
                            cellValue.Append(s);
                            string value = cellValue.ToString();
                            ftRow.Add(value);
                            m_curIndex = m_length; // IS-EOL should be true 
                            break;
                        }
                        else
                        {
                            // 遇到不正常格式
                            m_decodeWarns++;
                            // The text between the qualifier and the next delimiter is appended,
                            // and the cursor is left on that delimiter for D_DE.
                            string s = m_line.Substring(M_curIndex1, i - M_curIndex1);
                            cellValue.Append(s);
                            string value = cellValue.ToString();
                            ftRow.Add(value);
                            m_curIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Ordinary character, including any delimiter, copied as is.
                    cellValue.Append((char)ch);
                    m_curIndex++;
                }
            }
        }

        /// <summary>
        /// 这个方法是非常重要，基本要求是：
        /// 假设 C 是 FTFormatter 的实例，
        /// 那么：C.Decode(C.Encode(row)) 就等于 row.
        /// 
        /// ftRow 为 null 时返回空字符串。
        /// </summary>
        /// <param name="ftRow">A row in generic representation.</param>
        /// <returns>A formatted row, or an empty string.</returns>
        public string Encode(FTRow ftRow)
        {
            // A null row gives an empty string; a row with no cells also gives an empty string,
            // because the loop never runs.
            if (ftRow != null)
            {
                System.Text.StringBuilder output = new System.Text.StringBuilder();
                int idx = 0;
                foreach (string cell in ftRow)
                {
                    // The delimiter goes before every cell except the first; when it is null, the
                    // cells are run together.
                    if (idx > 0 && Delimiter != null)
                        output.Append(Delimiter);
                    // With a qualifier every cell is wrapped, even a null or empty one, so a null
                    // cell becomes two qualifiers and decodes back as an empty string.
                    if (m_useTextQualifier)
                    {
                        Encode(cell, m_textQualifier, output);
                    }
                    else
                    {
                        // Without a qualifier a null cell writes nothing, so it decodes as an
                        // empty string.
                        if (cell != null)
                            output.Append(cell);
                    }
                    idx++;
                }
                return output.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Wraps one cell in the qualifier and doubles each qualifier inside it; with a double
        /// quote, a"b becomes "a""b", which D_CELL_TQ reads back as a"b.
        /// </summary>
        private static void Encode(string cellValue, char tq, System.Text.StringBuilder output)
        {
            output.Append(tq);
            if (cellValue != null)
            {
                foreach (char ch in cellValue)
                {
                    output.Append(ch);
                    if (ch == tq)
                    {
                        output.Append(ch);
                    }
                }
            }
            output.Append(tq);
        }
    }
}
