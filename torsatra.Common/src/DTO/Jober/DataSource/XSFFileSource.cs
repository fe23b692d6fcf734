using System;

namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// Scan files (*.xsf) in a folder.
    /// </summary>
    [Serializable]
    public class XSFFileSource : APISourceStreamBase
    {
        public XSFFileSource()
        {
            FileFilter = "*.xsf";
        }
    }
}
