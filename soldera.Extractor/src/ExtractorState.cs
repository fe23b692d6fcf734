using System.Windows.Forms;

using torsatra.Common.Util;
using SOLDERALog;
using soldera.Normalize.Encryption.Common;

using ICSharpCode.SharpZipLib.Zip;


using soldera.Extractor.VMUtil;
using soldera.Extractor.Util;
namespace soldera.Extractor
{
    public delegate void ExtractorProgress(ExtractorActionEventArgs e);
    /// <summary>
    /// The values jump at 4 and 8 to group query, export and compress stages; stored or compared
    /// numbers depend on them, so keep the explicit values.
    /// </summary>
    public enum ExtractorState
    {
        Started=1,          // begin query
        Finished,           // end query
        ExportStarted =4,     // begin export
        Exporting,            // in the export action 
        ExportFinished,       // end the export action   
        CompressStarted=8,    // begin compress 
        Compressing,          // in the compress action
        CompressFinished,     // end the compress action
        /// <summary>
        /// Fault and the FTP states follow on from 10, so Fault is 11.
        /// </summary>
        Fault,                // exception
        FTPBegin,
        FTPEnd,
        FTPUploading,
        FTPExcepted
    }
}
