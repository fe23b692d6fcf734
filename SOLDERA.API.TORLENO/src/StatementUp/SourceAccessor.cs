/*
 * Tells whether a directory sits on a local, non-network drive by matching its root to the
 * machine's drive names, ignoring case. A root that matches no drive gives false. SourceAccessor
 * pairs an accessor with its source.
 */
using System;
using System.IO;

namespace SOLDERA.API.TORLENO.StatementUp
{
	public static class SourceAccessor
	{

		public static bool IsLocalFilePath(DirectoryInfo dir)
		{
			foreach (var driveInfo in DriveInfo.GetDrives())
			{
				if (String.Compare(dir.Root.FullName, driveInfo.Name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return driveInfo.DriveType != DriveType.Network;
				}
			}
			return false;
		}


	}

	public class SourceAccessor<TAccessor, TSource>
	{
		public TAccessor Accessor;
		public TSource Source;

		public SourceAccessor(TAccessor accessor, TSource source)
		{
			this.Accessor = accessor;
			this.Source = source;
		}
	}
}
