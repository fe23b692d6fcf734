/*
 * Checks whether a directory's root is a local, non-network drive, and holds a generic pair of an
 * accessor and its source.
 */
using System;
using System.IO;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public static class SourceAccessor
    {
        public static bool IsLocalFilePath( DirectoryInfo dir ) {
            // The root "C:\" is matched against the drive name "C:\" without regard to case. A
            // mapped network drive gives false. A UNC root such as "\\server\share" matches no
            // drive and also gives false.
            foreach (var drive in DriveInfo.GetDrives())
                if (String.Compare( dir.Root.FullName, drive.Name, StringComparison.OrdinalIgnoreCase ) == 0)
                return drive.DriveType != DriveType.Network;
            return false;
        }
    }

    public class SourceAccessor<TAccessor, TSource>
    {
        public TAccessor Accessor;
        public TSource Source;

        public SourceAccessor( TAccessor accessor, TSource source )
        {
            this.Accessor = accessor;
            this.Source = source;
        }
    }
}
