/*
 * Builds one zip archive at maximum compression. The constructor creates the file, each ZipFiles
 * call appends one entry named after the file alone, and Dispose writes the archive's closing
 * directory.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Writes one zip file; each ZipFiles call adds a file under its own name. Dispose finishes
    /// the archive.
    /// </summary>
    public class ZipUtil : IDisposable
    {
        private ZipOutputStream zipStream;

        public ZipUtil(string zipFile)
        {
            zipStream = new ZipOutputStream(File.Create(zipFile));
            zipStream.SetLevel(9);
        }

        public void ZipFiles(string file)
        {
            FileInfo fi = new FileInfo(file);
            // Only the file name is kept, so folder structure is not stored in the archive.
            ZipEntry entry = new ZipEntry(ZipEntry.CleanName(fi.Name));
            entry.DateTime = fi.LastWriteTime;
            entry.Size = fi.Length;
            zipStream.PutNextEntry(entry);
            using (FileStream fs = fi.OpenRead())
            {
                fs.CopyTo(zipStream);
            }
            zipStream.CloseEntry();
        }

        public void Dispose()
        {
            // Nulling the stream makes a second Dispose do nothing.
            if (zipStream != null)
            {
                zipStream.Finish();
                zipStream.Close();
                zipStream = null;
            }
        }
    }
}
