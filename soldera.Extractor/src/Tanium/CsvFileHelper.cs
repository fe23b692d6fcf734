/*
 * Copies a text file line by line as UTF-8 into a new file, dropping the lines whose zero-based
 * indexes are listed, and returns the number of lines written. The two public wrappers flatten
 * grouped index lists into one ascending list for CopyContentWithShipLineNums. In each group they
 * keep the last entry and mark the rest for skipping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace soldera.Extractor.Tanium {
    public static class CsvFileHelper
    {
        /// <summary>
        /// Copy a csv file content to another file. But with some lines skipped.
        /// 
        /// This method supported one - line - spanned skip, which means all lines to be 
        /// skipped are single lines and they don't comform to multiple line fields syntax of 
        /// CSV format. If lines skipped comform to multiple line field format, please 
        /// invoke overloaded method: CopyFileSkipRowsInMultiLines.
        /// </summary>
        public static int CopyFileSkipRowsInSingleLine(string readFilePath, string writeFilePath, Dictionary<string, List<int>> skipLinesGroup)
        {
            return CopyContentWithShipLineNums(readFilePath, writeFilePath, skipLinesGroup.Values.Select(l => l.Where(i => i > 0).Reverse().Skip(1))
                                                                                         .SelectMany(v => v)
                                                                                         .OrderBy(v => v)
                                                                                         .ToList());
        }

        public static int CopyFileSkipRowsInMultiLines(string readFilePath, string writeFilePath, Dictionary<string, List<List<int>>> skipLinesGroup)
        {
            return CopyContentWithShipLineNums(readFilePath, writeFilePath, skipLinesGroup.Values.Select(l => l.AsEnumerable().Reverse().Skip(1))
                                                                                         .SelectMany(v => v.SelectMany((vv) => vv.Where(i => i > 0)))
                                                                                         .OrderBy(v => v)
                                                                                         .ToList());
        }

        public static int CopyContentWithShipLineNums(string readFilePath, string writeFilePath, List<int> skipLineIndexes)
        {
            int lineCount = 0;

            using (var reader = new StreamReader(readFilePath, Encoding.UTF8))
            {
                int lineIndex = 0;
                int skipLineIndex = -1;

                // The enumerator advances in step with the lines read, so the list must be
                // ascending. A duplicate or out-of-order index is never matched again and stops
                // all later skips. An empty list leaves -1, so no line is skipped.
                var itr = skipLineIndexes.GetEnumerator();
                if (itr.MoveNext())
                {
                    skipLineIndex = itr.Current;
                }

                // Opened with append set to false, so any existing target file is overwritten.
                using (var writer = new StreamWriter(writeFilePath, false, Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        if (skipLineIndex == lineIndex)
                        {
                            // Once the list is used up, skipLineIndex keeps a value that lineIndex
                            // has already passed, so every remaining line is written.
                            if (itr.MoveNext())
                            {
                                skipLineIndex = itr.Current;
                            }
                        }
                        else
                        {
                            writer.WriteLine(line);
                            lineCount++;
                        }
                        lineIndex++;
                    } //EOF:While
                }
            }

            return lineCount;
        }
    }
}
