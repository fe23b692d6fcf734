using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO.Jober.DataSource
{
    /// <summary>
    /// A source read as a stream of files: an input folder (or API address), the rule for what
    /// happens to the input afterwards, and the transform configurations to apply.
    /// </summary>
    [Serializable]
    public class APISourceStreamBase : DataSourceAPI
    {
        public APISourceStreamBase()
        {
            FileFilter = "*.*";
        }

        /// <summary>
        /// Name of a RulesOptions value.
        /// </summary>
        public string Rules { get; set; }
        public int BatchSize { get; set; }
        public string FileFilter { get; set; }

        public string InFolder { get; set; }
        public string InUser { get; set; }
        public string InPassword { get; set; }
        public string OutFolder { get; set; }
        public string OutUser { get; set; }
        public string OutPassword { get; set; }
        public string PathExceptionFileStore { get; set; }
        public string OutExceptionUser { get; set; }
        public string OutExceptionPassword { get; set; }
        public List<string> CollExceptionFileStore { get; set; }

        public string ApiInUri { get; set; }
        public string ApiInUserName { get; set; }
        public string ApiInPassword { get; set; }

        public string ConfigFileNameStreamPuzzle { get; set; }
        public string ConfigFilePathStreamPuzzle { get; set; }
        public string ConfigFilePathStreamAdapter { get; set; }
        public string PuzzleTransConfigContent { get; set; }
        public string AdapterTransConfigContent { get; set; }
        /// <summary>
        /// An already loaded puzzle transform configuration; used instead of the content or file.
        /// </summary>
        public object PuzzleTransConfigObject { get; set; }
    }
}
