using System;
using System.Collections.Generic;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// APITask Handler Info
    /// </summary>
    public class APIHandlerInfo
    {
        /// <summary>
        /// Session Key
        /// </summary>
        public string SessionKey { get; set; }
        /// <summary>
        /// Process ID
        /// </summary>
        public Int32 ProcessId { get; set; }
        /// <summary>
        /// Input Folder
        /// </summary>
        public string InputPath { get; set; }
        /// <summary>
        /// Output Folder
        /// </summary>
        public string OutputPath { get; set; }
        /// <summary>
        /// API Task DTO
        /// </summary>
        public APITaskDTO TaskDTO { get; set; }
        /// <summary>
        /// API Data
        /// </summary>
        public string APIData { get; set; }
        /// <summary>
        /// Discovery Source List
        /// </summary>
        public string DiscSourceList { get; set; }
    }
}
