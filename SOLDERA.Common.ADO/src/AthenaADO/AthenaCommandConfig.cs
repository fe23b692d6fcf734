/*
 * Holds per-command settings: MaxPageSize starts from AthenaConnectionConfig.GetMaxPageSize (the
 * config value, or 1000), and DEBUG_TimeSpanQuery collects the time the reader spends in page
 * requests.
 */
using System;
using Newtonsoft.Json;
using SOLDERALog;
using Athena;
using Amazon.Runtime;
using Amazon.Athena;
using Amazon.Athena.Model;
using System.Data.SqlClient;
using System.Data.Common;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaCommandConfig
    {
        public int MaxPageSize { get; set; }

        public Action<AthenaExecDataReader> DEBUG_MakePageRequest_Begin { get; set; }

        public TimeSpan DEBUG_TimeSpanQuery { get; set; }

        public AthenaCommandConfig()
        {
            MaxPageSize = AthenaConnectionConfig.GetMaxPageSize();
        }

    }
}
