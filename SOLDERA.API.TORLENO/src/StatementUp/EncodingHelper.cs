/*
 * Static helpers for byte arrays, streams, hashing, XML nodes and text patterns. The byte
 * functions build on each other: FindBytes finds the first offset of a sequence, ReplaceBytesOne
 * uses it to splice in one replacement, and ReplaceBytes repeats that over the part not yet
 * searched. CopyStream is the buffered copy that ConcatFiles runs once per input file. No state is
 * shared between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SOLDERA.API.TORLENO.StatementUp
{
    public static class EncodingHelper
    {
        /// <summary>
        /// Maps each element to its zero-based position, e.g. ["a","b"] gives a→0 and b→1. A
        /// repeated element makes ToDictionary throw ArgumentException.
        /// </summary>
        public static IDictionary<T, Int32> ToIndexDictionary<T>(this IEnumerable<T> values)
        {
            return values.Select((v, i) => new Tuple<T, Int32>(v, i))
               .ToDictionary(i => i.Item1, i => i.Item2);
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of input (Encoding.Unicode), so the same text
        /// hashed as UTF-8 gives a different result. The 16-byte digest becomes 32 lowercase hex
        /// characters, two per byte.
        /// </summary>
        public static string To32CharStringByMD5(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.Unicode.GetBytes(input));
                
                StringBuilder edcrypedString = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    edcrypedString.Append(data[i].ToString("x2"));
                }
                return edcrypedString.ToString();
            }
        }

        public static XmlNode FactorCDATANode(string value)
        {
            // The node belongs to a throwaway XmlDocument, so a caller must import it with
            // ImportNode before appending it to another document.
            var cDataNode = new XmlDocument().CreateNode(XmlNodeType.CDATA, "", "");
            cDataNode.InnerText = value;

            return cDataNode;
        }

        public static int FindBytes(byte[] src, byte[] find)
        {
            int index = -1;
            int matchIndex = 0;
            // handle the complete source array
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == find[matchIndex])
                {
                    if (matchIndex == (find.Length - 1))
                    {
                        index = i - matchIndex;
                        break;
                    }
                    matchIndex++;
                }
                else 
                {
                    // On a mismatch, i goes back to the candidate start, and the loop's i++
                    // retries one byte later. E.g. src 1,1,2 with find 1,2: the attempt at 0 fails
                    // at i=1, so the next attempt starts at 1 and succeeds, returning 1.
                    i -= matchIndex;
                    matchIndex = 0;
                }
            }
            return index;
        }

        public static byte[] ReplaceBytes(byte[] src, byte[] search, byte[] repl)
        {
            byte[] results = null;

            byte[] current = src;
            // Repeats single replacements until none is found; each search resumes after the
            // previous replacement, so bytes inserted by repl are not searched again.
            int offset = 0;
            byte[] tail;
            while ((results = ReplaceBytesOne(tail = current.Skip(offset).ToArray(), search, repl)) != null)
            {
                // The tail is searched again to learn where the replacement went. E.g. src a,X,b,X
                // with search X and repl Y,Y: the first pass gives a,Y,Y,b,X and offset 3. The
                // tail b,X then gives a,Y,Y,b,Y,Y and offset 6, and the empty tail ends the loop.
                int index = FindBytes(tail, search);
                current = current.Take(offset).Concat(results).ToArray();
                offset += index + repl.Length;
            }

            return current;
        }


        /// <summary>
        /// Replaces only the first occurrence and returns null when search is absent, which
        /// ReplaceBytes uses as its stop signal.
        /// </summary>
        public static byte[] ReplaceBytesOne(byte[] src, byte[] search, byte[] repl)
        {
            byte[] dst = null;
            int index = FindBytes(src, search);
            if (index >= 0)
            {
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
            return dst;
        }

        /// <summary>
        /// Drops the first outputCount bytes, and callers must use the returned list, which may be
        /// a new instance. E.g. with 100 bytes, dropping 10 (20 &lt; 90) removes in place, while
        /// dropping 40 (80 &lt; 60 is false) copies the remaining 60.
        /// </summary>
        public static IList<byte> FastTruncate(IList<byte> outputBuffer, int outputCount, int capacity)
        {
            if (outputCount * 2 < outputBuffer.Count - outputCount)
            {
                for (var i = 0; i < outputCount; i++)
                {
                    outputBuffer.RemoveAt(0);
                }
            }
            else
            {
                // Setting Capacity below Count throws ArgumentOutOfRangeException, so capacity
                // must be at least the number of bytes left.
                outputBuffer = new List<byte>(outputBuffer.Skip(outputCount));
                ((List<byte>)outputBuffer).Capacity = capacity;  // trim excess
            }

            return outputBuffer;
        }

        public static void CopyStream(Stream destination, Stream source, int bufferSize)
        {
            byte[] array = new byte[bufferSize];
            int count;
            while ((count = source.Read(array, 0, array.Length)) != 0)
                destination.Write(array, 0, count);
        }
        /// <summary>
        /// Writes the inputs in array order. Each source is opened lazily by the Select and
        /// disposed right after its copy, so only one input is open at a time.
        /// </summary>
        public static void ConcatFiles(string[] inputFiles, string outputFile, int bufferSize)
        {
            // FileMode.Create truncates an existing output file before writing.
            using (var output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
                foreach (var srcFile in inputFiles.Select(ii => File.OpenRead(ii)))
                    using (srcFile)
                        EncodingHelper.CopyStream(output, srcFile, bufferSize);
        }

        public static bool IsWildcardMatch(string pattern, string text, bool caseSensitive = false)
        {
            // http://stackoverflow.com/questions/725539/c-sharp-net-like-operator
            pattern = Regex.Escape(pattern);
            // All metacharacters are escaped first, then the escaped '?' is turned into '.', so
            // the new dots stay wildcards.
            pattern = pattern.Replace("\\?", ".");
            // The regex is anchored, so the pattern must match the whole text.
            pattern = pattern.Replace("\\*", ".*?");
            // Regex.Escape turns a space into backslash-space, so each space then matches any one
            // whitespace character. E.g. "a?c*" becomes ^a.c.*?$ and matches "abcdef". Case is
            // ignored unless caseSensitive is true.
            pattern = pattern.Replace("\\ ", "\\s");
            return new Regex("^" + pattern + "$", caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).IsMatch(text);
        }

        public static string ReplaceInGroup(string stringToSearch, Regex matchCriteria, IDictionary<string, string> replaceMap)
        {
            string modified = matchCriteria.Replace(stringToSearch, (match) =>
            {
                var newValue = match.Value;
                try
                {
                    foreach (var key in replaceMap.Keys)
                    {
                        newValue = newValue.Replace(match.Groups[key].Value, replaceMap[key]);
                    }

                    return newValue;
                }
                catch (Exception)
                {
                    // A key whose group did not capture has an empty Value, and String.Replace
                    // throws ArgumentException on an empty old value. The whole match is then kept
                    // unchanged, including any replacements already made for earlier keys.
                    return match.Value;
                }
            });
            return modified;
        }
    }
}
