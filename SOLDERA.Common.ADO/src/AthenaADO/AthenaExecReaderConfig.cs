/*
 * Per-reader settings: the objects a reader runs against, row column names, a page size, a query
 * execution id, and debugging hooks and counters.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;

namespace SOLDERA.Common.ADO.AthenaADO
{
    #region AthenaExec

    public class AthenaExecReaderConfig
    {
        public AthenaExecConnection Connection { get; set; }
        public AthenaExecCommand Command { get; set; }
        public AthenaCommand AthenaCommand { get; set; }
        public String ROW_VALUE_Name { get; set; }
        public String ROW_VERSION_Name { get; set; }

        #region For Debug

        public Action<AthenaExecDataReader> DEBUG_ReadCore { get; set; }
        public Func<AthenaExecDataReader, bool> DEBUG_NextResult { get; set; }
        public int DEBUG_MaxReadCount { get; set; }
        public TimeSpan DEBUG_TimeSpanQuery { get; set; }
        public Action<AthenaExecDataReader> DEBUG_MakePageRequest_Begin { get; set; }

        private Dictionary<String, Object> _DEBUG_Context = new Dictionary<string, object>();
        public Dictionary<String, Object> DEBUG_Context
        {
            get
            {
                return this._DEBUG_Context;
            }
            set
            {
                this._DEBUG_Context = value;
            }
        }

        public int MaxPageSize { get; set; }

        public String QueryExecutionId { get; set; }

        /// <summary>
        /// Copies only the debug members and MaxPageSize, while Connection, the commands, the row
        /// names and QueryExecutionId stay with each reader. DEBUG_Context is assigned by
        /// reference, so after the call both configs share one dictionary.
        /// </summary>
        public void Pass(AthenaExecReaderConfig pass) {
            pass.DEBUG_Context = this.DEBUG_Context;
            pass.DEBUG_MakePageRequest_Begin = this.DEBUG_MakePageRequest_Begin;
            pass.DEBUG_MaxReadCount = this.DEBUG_MaxReadCount;
            pass.DEBUG_NextResult = this.DEBUG_NextResult;
            pass.DEBUG_ReadCore = this.DEBUG_ReadCore;
            pass.DEBUG_TimeSpanQuery = this.DEBUG_TimeSpanQuery;
            pass.MaxPageSize = this.MaxPageSize;
        }
        #endregion
    }
    #endregion
}
