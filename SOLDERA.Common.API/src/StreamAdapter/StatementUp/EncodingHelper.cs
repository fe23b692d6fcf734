/*
 * Byte, string, XML, stream and file helpers. FindBytes is the search that both ReplaceBytesOne
 * and ReplaceBytes build on, and ConcatFiles copies each input through CopyStream. The remaining
 * helpers stand alone: index dictionaries, MD5 hex digests, CDATA nodes, in-place truncation of a
 * byte buffer, wildcard matching and replacement inside regex groups.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System;
    using Newtonsoft.Json;
    using HtmlAgilityPack;
    using System.Net.Http;
    using System.Text.RegularExpressions;

    public static class EncodingHelper
    {
        /// <summary>
        /// Maps each value to its position, so ["a","b"] gives {a:0, b:1}. A duplicate value makes
        /// ToDictionary throw.
        /// </summary>
        public static IDictionary<T, int> ToIndexDictionary<T>(this IEnumerable<T> values)
        {
            return values.Select((v, i) => new Tuple<T, int>(v, i)).ToDictionary(i => i.Item1, i => i.Item2);
        }
        public static string To32CharStringByMD5(string input)
        {
            using(MD5 md5Hash = MD5.Create())
            {
                // Hashes the UTF-16 little-endian bytes of the input, so the digest differs from
                // one taken over UTF-8. The 16 hash bytes become 32 lowercase hex characters.
                byte[] data = md5Hash.ComputeHash(Encoding.Unicode.GetBytes(input));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }
        public static XmlNode FactorCDATANode(string value) {
            var xmlDocument = new XmlDocument();
            // The node belongs to a throwaway XmlDocument, so another document has to import it
            // before inserting it. InnerText sets the CDATA content.
            var xmlNode = xmlDocument.CreateNode(XmlNodeType.CDATA, "", "");
            xmlNode.InnerText = value;
            return xmlNode;
        }
        /// <summary>
        /// Returns the start index of the first occurrence of search in src, or -1 when there is
        /// none, including when src is empty. A non-empty src requires a non-empty search, because
        /// search[0] is read.
        /// </summary>
        public static int FindBytes(byte[] src, byte[] search)
        {
            int index = -1;
            int matchIndex = 0;
            // handle the complete source array
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == search[matchIndex])
                {
                    if (matchIndex == (search.Length - 1))
                    {
                        index = i - matchIndex;
                        break;
                    }
                    matchIndex++;
                }
                else
                {
                    // Steps back so that the loop's increment resumes one byte after the start of
                    // the failed partial match. With src {1,1,2} and search {1,2}, the mismatch at
                    // i=1 resets i to 0, and the loop then finds the match at index 1.
                    i -= matchIndex;
                    matchIndex = 0;
                }

            }
            return index;
        }
        public static byte[] ReplaceBytes(byte[] src, byte[] search, byte[] repl)
        {
            byte[] dst = null;
            byte[] temp = src;
            // Repeats until nothing is found; each search resumes after the previous replacement,
            // so bytes inserted by repl are not searched again.
            int offset = 0;
            byte[] tail;
            // Each pass searches only the tail after offset. FindBytes on an empty tail returns
            // -1, which ends the loop.
            while ((dst = ReplaceBytesOne(tail = temp.Skip(offset).ToArray(), search, repl)) != null)
            {
                int index = FindBytes(tail, search);
                temp = temp.Take(offset).Concat(dst).ToArray();
                // With src {1,2,1,2}, search {1,2} and repl {9}, the first pass gives {9,1,2} and
                // offset 1. The second gives {9,9} and offset 2, and the empty tail then stops the
                // loop.
                offset += index + repl.Length;
            }
            return temp;
        }
        public static byte[] ReplaceBytesOne(byte[] src, byte[] search, byte[] repl)
        {
            byte[] dst = null;
            int index = FindBytes(src, search);
            if (index >= 0)
            {
                // The new length drops search.Length bytes and adds repl.Length bytes.
                dst = new byte[src.Length - search.Length + repl.Length];

                // before found array
                Buffer.BlockCopy(src, 0, dst, 0, index);
                // repl copy
                Buffer.BlockCopy(repl, 0, dst, index, repl.Length);
                // rest of src array
                Buffer.BlockCopy(
                    src,
                    index + search.Length,
                    dst,
                    index + repl.Length,
                    src.Length - (index + search.Length));
            }
            // A null return means that nothing was found, which ReplaceBytes treats as its stop
            // signal.
            return dst;
        }
        /// <summary>
        /// Drops the first outputCount bytes. Callers must use the returned list, because it is a
        /// new instance when the second branch runs.
        /// </summary>
        public static IList<byte> FastTruncate(IList<byte> outputBuffer, int outputCount, int capacity) {
            // Removes in place when the cut is small beside what remains. For example, Count 100
            // and outputCount 10 test 20 < 90 and remove in place, while outputCount 40 tests 80 <
            // 60 and builds a new list.
            if(outputCount * 2 < outputBuffer.Count - outputCount) {
                for(var i  = 0; i < outputCount; i++) {
                    outputBuffer.RemoveAt(0);
                }
            }
            else {
                // The cast needs a List<byte>. A capacity smaller than the remaining count makes
                // the Capacity setter throw.
                outputBuffer = new List<byte>(outputBuffer.Skip(outputCount));
                ((List<byte>)outputBuffer).Capacity = capacity;
            }
            return outputBuffer;
        }
        public static void CopyStream(Stream destination, Stream source, int bufferSize)
        {
            int count;
            byte[] buffer = new byte[bufferSize];
            // Copies until Read returns 0. Neither stream is flushed or rewound here.
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, count);
            }
        }
        public static void ConcatFiles(string[] inputFiles, string outputFile, int bufferSize)
        {
            // File.Create truncates any existing output file.
            using (var output = File.Create(outputFile))
            {
                // Inputs open lazily one at a time and are closed after copying.
                foreach (var input in inputFiles.Select(ii => File.OpenRead(ii)))
                {
                    using (input)
                    {
                        EncodingHelper.CopyStream(output, input, bufferSize);
                    }
                }
            }
        }
        public static bool IsWildcardMatch(string pattern, string text, bool caseSensitive = false)
        {
            // All regex characters are escaped first, then the escaped '?' becomes '.'.
            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace("\\?", ".");
            // "*" becomes lazy ".*?". The regex is anchored, so the pattern must match the whole
            // text; for example "a*b" does not match "xxaQb".
            pattern = pattern.Replace("\\*", ".*?");
            // Regex.Escape turns a space into "\ ", so a space in the pattern then matches any
            // single whitespace character, such as a tab.
            pattern = pattern.Replace("\\ ", "\\s");
            return new Regex("^" + pattern + "$", caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).IsMatch(text);
        }
        /// <summary>
        /// For each match, replaces every occurrence of each named group's captured text within the
        /// match with the mapped string. Keys are applied in dictionary order, so later keys see
        /// the earlier replacements.
        /// </summary>
        public static string ReplaceInGroup(string stringToSearch, Regex matchCriteria, IDictionary<string, string> replaceMap) {
            return matchCriteria.Replace(
                stringToSearch,
                (match) =>
                {
                    var result = match.Value;
                    try
                    {
                        foreach (var key in replaceMap.Keys)
                        {
                            result = result.Replace(match.Groups[key].Value, replaceMap[key]);
                        }
                        return result;
                    }
                    catch (Exception)
                    {
                        // A key naming a group that is absent or did not capture yields an empty
                        // value, and string.Replace throws on an empty search string. The whole
                        // match is then left unchanged.
                        return match.Value;
                    }
                }
            );
        }
    }
}
