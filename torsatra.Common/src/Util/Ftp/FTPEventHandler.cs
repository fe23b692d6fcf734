using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Receives the progress of uploads and downloads.
    /// </summary>
    public interface FTPEventHandler
    {
        void Handle(FTPEvent e);

        /// <summary>
        /// Gives the handler the object whose progress it reports.
        /// </summary>
        void Process(object o);
    }
}
