using System;
using System.IO;
using System.Text;

namespace SOLDERA.Package
{
    /// <summary>
    /// The resource package (BDNARES.bpk) beside the program. Its format is not part of this
    /// source, so no entry can be read from it: opening a missing file throws, and so does every
    /// load; callers fall back on the loose file of the same name.
    /// </summary>
    public class Package : IDisposable
    {
        private readonly FileStream stream;

        public Package(string path)
        {
            stream = File.OpenRead(path);
        }

        public byte[] LoadFileBytes(string key)
        {
            throw new NotSupportedException(string.Format("Cannot read entry '{0}' of package '{1}'.", key, stream.Name));
        }

        public string LoadFileString(string key)
        {
            return Encoding.UTF8.GetString(LoadFileBytes(key));
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }

    /// <summary>
    /// Name of a file kept in the package or beside the program.
    /// </summary>
    public class FileKey
    {
        public string Name { get; private set; }

        public FileKey(string name)
        {
            Name = name;
        }
    }
}
