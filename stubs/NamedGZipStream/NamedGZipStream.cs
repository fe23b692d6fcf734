// Stands in for NamedGZipStream of the Toenda compression library (Toenda.Foundation.IO.Compression),
// which no package registry serves: a gzip writing stream that stores the inner file name in the
// gzip header. Hands on to SharpCompress's GZipStream, which writes the FileName field.
using System.IO;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate;
using SharpCompress.IO;

namespace Toenda.Foundation.IO.Compression
{
    public class NamedGZipStream : GZipStream
    {
        public NamedGZipStream(Stream stream, string fileName, bool leaveOpen)
            : base(SharpCompressStream.Create(stream, leaveOpen, false, 81920, false), CompressionMode.Compress)
        {
            FileName = fileName;
        }
    }
}
