using System;

namespace torsatra.Common.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// The folder the program was started from.
        /// </summary>
        public static string GetAppHomeBinPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// True for a network path such as \\server\share\folder.
        /// </summary>
        public static bool IsSharedPath(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }
    }
}
