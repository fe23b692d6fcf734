/*
 * Formats quoted CSV rows and opens per-name .csv writers in a folder.
 */
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;
using System;
using System.Linq;

namespace SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders
{
    public static class CsvTetris
    {

        public static string FormatCsvRow(string[] texts)
        {
            // Null becomes empty, quotes are doubled, and every field is quoted: [a, null, b"c]
            // gives "a","","b""c".
            return string.Join(",", texts.Select(text => text ?? "").Select(text => text.Replace("\"", "\"\"")).Select(text => string.Format("\"{0}\"", text)));
        }

        public static Func<string, System.IO.TextWriter> FactorLocalWriter(string folder)
        {
            return name =>
            {
                // File.CreateText replaces an existing file with the same name; the caller
                // disposes the writer.
                return System.IO.File.CreateText(System.IO.Path.Combine(folder, string.Format("{0}{1}", name, ".csv")));
            };
        }
    }

}
