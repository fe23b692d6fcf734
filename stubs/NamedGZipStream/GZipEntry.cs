// Stands in for GZipEntry of the Toenda compression library (Toenda.Foundation.IO.Compression),
// which no package registry serves: lists the entries of a gzip stream with the file name stored
// in the header. Hands on to SharpCompress's GZipReader.
using System.Collections.Generic;
using System.IO;
using SharpCompress.Readers;
using SharpCompress.Readers.GZip;

namespace Toenda.Foundation.IO.Compression
{
    public class GZipEntry
    {
        public string FilePath { get; private set; }

        public static IEnumerable<GZipEntry> GetEntries(Stream stream)
        {
            using (var reader = GZipReader.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
            {
                while (reader.MoveToNextEntry())
                    yield return new GZipEntry { FilePath = reader.Entry.Key };
            }
        }
    }
}
