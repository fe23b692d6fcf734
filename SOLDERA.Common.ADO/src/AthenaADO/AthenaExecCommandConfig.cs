/*
 * Carries an AthenaCommand, a page size and an Action taking the reader, as settable properties
 * with no logic of their own.
 */
using System;
using Amazon;
using Amazon.Athena;
using Amazon.Athena.Model;
using Athena;
using SOLDERALog;
using Newtonsoft.Json;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaExecCommandConfig
    {
        public AthenaCommand AthenaCommand { get; set; }
        public int MaxPageSize { get; set; }
        public Action<AthenaExecDataReader> DEBUG_MakePageRequest_Begin { get; set; }
    }
}
