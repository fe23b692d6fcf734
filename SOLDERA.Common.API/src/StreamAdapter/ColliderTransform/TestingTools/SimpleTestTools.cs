/*
 * Compares text files by how often each line occurs, ignoring line order, with lines identified
 * only by string.GetHashCode. Equivalent checks whether sequences of lines hold the same count per
 * hash, and lists the files of one directory whose same-named file in another directory differs.
 * Deltalent takes that list and, for each file, builds a pair of DeltaTable objects showing which
 * lines each side has in surplus. Files are read as UTF-8 unless an encoding is given.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform.TestingTools
{
    public static class Deltalent
    {
        /// <summary>
        /// Find files in source directory and compare one by one with the files witch relative path are same in the target directory.
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="newDir"></param>
        /// <returns></returns>
        public static IDictionary<string, Tuple<DeltaTable, DeltaTable>> FindDifferFilesInDirs(string srcDir, string newDir)
        {
            // Keys are file names relative to both directories; each value is the delta pair for
            // that file.
            var differFiles = Equivalent.FindDifferFilesInDirs(srcDir, newDir).ToArray();
            return differFiles.ToDictionary(d => d, d => LitsumEqualsOrDeltaInFiles(Path.Combine(srcDir, d), Path.Combine(newDir, d)));
        }

        public static Tuple<DeltaTable, DeltaTable> LitsumEqualsOrDeltaInFiles(string file1, string file2, Encoding encoding = null)
        {
            // Equal files give null, so a null result means no difference was found.
            if (Equivalent.IsLitsumEqualsInFiles(new[] { file1, file2 })) return null;
            return GetLitsumDeltaAsLines(File.ReadLines(file1, encoding ?? Encoding.UTF8), File.ReadLines(file2, encoding ?? Encoding.UTF8));
        }

        /// <summary>
        /// Describes one side of a comparison; all indexes are zero-based line numbers of that
        /// side.
        /// </summary>
        public class DeltaTable
        {
            /// <summary>
            /// The row of each hashcode.
            /// </summary>
            public IDictionary<int, IList<int>> AntiClairMap = new Dictionary<int, IList<int>>();
            /// <summary>
            /// Indexes of every line whose hash never occurs on the other side.
            /// </summary>
            public List<int> LinesMoreHashMore = new List<int>();
            /// <summary>
            /// For a hash found on both sides, the indexes of the occurrences beyond the other
            /// side's count, taken from the end.
            /// </summary>
            public List<int> LinesMoreHashEqual = new List<int>();
        }

        /// <summary>
        /// Item1 : paragraph1, Item2 : paragraph2.
        /// </summary>
        public static Tuple<DeltaTable, DeltaTable> GetLitsumDeltaAsLines(IEnumerable<string> paragraph1, IEnumerable<string> paragraph2)
        {
            Action<IEnumerable<string>, DeltaTable> distinctAndSum =
                (lines, table) => {
                     var clairMap = new Dictionary<int, IList<int>>();
                     int lineAt = 0;
                     foreach (var l in lines)
                     {
                         int hashItem = l.GetHashCode();
                         if (!clairMap.ContainsKey(hashItem)) clairMap.Add(hashItem, new List<int>());
                         clairMap[hashItem].Add(lineAt++);
                     }
                     table.AntiClairMap = clairMap.OrderBy(item => item.Key).ToDictionary(i => i.Key, i => i.Value);
                };
            var deltaResult = new Tuple<DeltaTable, DeltaTable>(new DeltaTable(), new DeltaTable());
            var deltaTables = new[] { deltaResult.Item1, deltaResult.Item2 };
            // ToArray forces the lazy Select, so both tables are filled before the intersection
            // below is computed.
            new[] { paragraph1, paragraph2 }.Select((p, i) => { distinctAndSum(p, deltaTables[i]); return true; }).ToArray();
            // Below statement is just get the equal hashes
            var intersectHash = deltaTables[0].AntiClairMap.Keys.Intersect(deltaTables[1].AntiClairMap.Keys).ToList();
            foreach (var t in deltaTables)
            {
                // The other table of t
                var ot = t == deltaTables[0] ? deltaTables[1] : deltaTables[0];
                foreach (var h in t.AntiClairMap.Keys)
                {
                    if (intersectHash.Contains(h)) t.LinesMoreHashEqual.AddRange(t.AntiClairMap[h].Skip(ot.AntiClairMap[h].Count()));// See also @LinesMoreHashEqual
                        else t.LinesMoreHashMore.AddRange(t.AntiClairMap[h]); // See also @LinesMoreHashMore
                }
            }
            return deltaResult;
        }
    }


    public static class Equivalent
    {
        /// <summary>
        /// Looks only at the top-level files of srcDir and yields file names, not paths, lazily.
        /// Files present only in newDir are never reported.
        /// </summary>
        public static IEnumerable<string> FindDifferFilesInDirs(string srcDir, string newDir)
        {
            var srcFiles = Directory.GetFiles(srcDir);
            foreach (var srcFilePath in srcFiles)
            {
                var srcFile = Path.GetFileName(srcFilePath);
                if (IsLitsumEqualsInFiles(new[] { srcFilePath, Path.Combine(newDir, srcFile) })) continue;
                yield return srcFile;
            }
        }

        public static bool IsLitsumEqualsInFiles(IEnumerable<string> files, Encoding encoding = null)
        {
            return IsLitsumEqualsAsLines(files.Select(f => File.ReadLines(f, encoding ?? Encoding.UTF8)));
        }

        public static bool IsLitsumEqualsAsLines(IEnumerable<IEnumerable<string>> paragraphs)
        {
            // Counts occurrences per line hash and builds the result in ascending hash order,
            // which SequenceEqual below compares pairwise.
            Func<IEnumerable<string>, IDictionary<int, int>> HashsCodeMap = lines => {
                var hashCodeMap = new Dictionary<int, int>();
                foreach (var l in lines)
                {
                    var key = l.GetHashCode();
                    if (!hashCodeMap.ContainsKey(key)) hashCodeMap.Add(key, 0);
                    hashCodeMap[key]++;
                }
                return hashCodeMap.OrderBy(item => item.Key).ToDictionary(i => i.Key, i => i.Value);
            };
            var hashCodeMapEquality = new FuncEqualityComparer<KeyValuePair<int, int>>(
                (a, b) => a.Key == b.Key && a.Value == b.Value
            );
            // Every paragraph is compared with the first one. An empty or single-item sequence
            // yields true.
            IDictionary<int, int> previous = null;
            foreach (var paragraph in paragraphs) {
                var map = HashsCodeMap(paragraph);
                if (previous == null) {
                    previous = HashsCodeMap(paragraph);
                } else {
                    // A different number of distinct hashes settles the result before the pairwise
                    // comparison.
                    if (map.Count != previous.Count) return false;
                    if(!map.SequenceEqual(previous, hashCodeMapEquality)) return false;
                }
            }
            return true;
        }
    }
}
