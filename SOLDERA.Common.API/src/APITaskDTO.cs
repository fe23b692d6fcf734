using System;
using System.Collections.Generic;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// APITask DTO
    /// </summary>
    public class APITaskDTO
    {
        /// <summary>
        /// IDataSourceAPI object
        /// </summary>
        public object Source { get; set; }
        /// <summary>
        /// Process ID
        /// </summary>
        public Int32 ProcessId { get; set; }
        /// <summary>
        /// Task ID
        /// </summary>
        public Int32 TaskId { get; set; }
        /// <summary>
        /// Inventory ID
        /// </summary>
        public Int32 InventoryId { get; set; }
        /// <summary>
        /// Company ID
        /// </summary>
        public Int32 CompanyId { get; set; }
        /// <summary>
        /// Normalize DBO Name
        /// </summary>
        public string NormalizeDBOName { get; set; }
        /// <summary>
        /// Publish DBO Name
        /// </summary>
        public string PublishDBOName { get; set; }
        /// <summary>
        /// Company Name
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// Discovery Source List
        /// </summary>
        public string DiscSourceList { get; set; }
    }
}
