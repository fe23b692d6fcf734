using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Progress of one transfer: bytes moved so far out of the file size.
    /// </summary>
    public class FTPEvent
    {
        public FTPEvent(long progress, long size)
        {
            Progress = progress;
            Size = size;
        }

        public long Progress { get; private set; }

        public long Size { get; private set; }
    }
}
