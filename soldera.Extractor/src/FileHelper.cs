/*
 * Converts a fixed-width text file into a CSV file. The first line is held back until the second
 * line has been read. GetColumns takes column boundaries from the spaces in that second line.
 * FormatLine then cuts the held first line and every later line by those columns, and each cut
 * line is written as quoted, comma-separated cells. The second line is never written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using soldera.Extractor.I18N;

namespace soldera.Extractor
{
	public class FileHelper
	{
		public bool FileToCSV(String inputFilePath, String outputFilePath)
		{
			StreamReader sr;
			StreamWriter sw;

			try
			{
				sr = new StreamReader(inputFilePath);
				sw = new StreamWriter(outputFilePath, false);

				Stopwatch sp = new Stopwatch();
				sp.Start();

				int lineNum = 0;
				String line;
				String pLine = "";
				List<Column> cols = null;
				String newLine;

				Console.WriteLine(Resource.BeginExportAction);

				while ((line = sr.ReadLine()) != null)
				{
					if (lineNum == 0)
					{
						pLine = line;
					}
					else if (lineNum == 1)
					{
						cols = GetColumns(line);
						newLine = FormatLine(pLine, cols, lineNum);
						if (newLine != String.Empty)
						{
							sw.WriteLine(newLine);
						}
					}
					else
					{
						newLine = FormatLine(line, cols, lineNum);
						if (newLine != String.Empty)
						{
							sw.WriteLine(newLine);
						}
					}

					lineNum++;
				}

				sp.Stop();
				// Subtracting 2 leaves out the first two lines, so the count covers only the lines
				// after them.
				Console.WriteLine(Resource.ExportResultSummary, lineNum - 2, sp.Elapsed.Duration().ToString());

				sw.Close();
				sr.Close();

				Console.WriteLine("");
				Console.WriteLine(Resource.ExportActionSuccess);

				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				return false;
			}

		}

		private string FormatLine(string line, List<Column> columns, int num)
		{
			StringBuilder result = new StringBuilder();
			string item;

			try
			{
				foreach (Column col in columns)
				{
					if (!col.IsEndColumn)
					{
						// A line shorter than Start + Length throws here, and the catch turns that
						// into a skipped line. The end column instead takes everything up to the
						// end of the line.
						item = line.Substring(col.Start, col.Length).Trim();
					}
					else
					{
						item = line.Substring(col.Start, line.Length - col.Start).Trim();
					}

					Encode(item, '\"', result);

					if (!col.IsEndColumn)
					{
						result.Append(",");
					}
				}
				return result.ToString();
			}
			catch
			{
				Console.WriteLine(String.Format(Resource.CSVParseFailInLine, num));
				// An empty result tells FileToCSV to write nothing for this line.
				return String.Empty;
			}
		}

		/// <summary>
		/// Wraps the value in tq and doubles each tq inside it, so ab"c becomes "ab""c".
		/// </summary>
		private static void Encode(string cellValue, char tq, StringBuilder output)
		{
			output.Append(tq);

			if (cellValue != null)
			{
				char ch;
				int i;
				for (i = 0; i < cellValue.Length; i++)
				{
					ch = cellValue[i];
					output.Append(ch);
					if (ch == tq)
					{
						output.Append(ch);
					}
				}
			}

			output.Append(tq);
		}



		private List<Column> GetColumns(String line)
		{
			List<Column> rtv = new List<Column>();
			int start = 0;
			int length = 0;

			// Each space closes the current column, and the next column starts just after it. The
			// last character closes the end column. For "--- --" this gives Start 0 Length 3, then
			// Start 4 marked as end. Two adjacent spaces give a zero-length column.
			for (int i = 0; i < line.Length; i++)
			{
				string s = line.Substring(i, 1);
				bool endflag = false;
				if (i == line.Length - 1)
				{
					endflag = true;
				}

				if (s.Equals(" ") || endflag)
				{
					Column col = new Column();
					col.Start = start;
					col.Length = length;
					col.IsEndColumn = endflag;
					rtv.Add(col);
					start = i + 1;
					length = 0;
				}
				else
				{
					length++;
				}
			}

			return rtv;
		}

	}

	public class Column
	{
		private int m_start;
		private int m_Length;
		private bool m_isEndColumn;

		public int Start
		{
			get { return m_start; }
			set { m_start = value; }
		}

		public int Length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		public bool IsEndColumn
		{
			get { return m_isEndColumn; }
			set { m_isEndColumn = value; }
		}
	}
}
