/*
 * Declares a single Transform entry point where every argument is optional, so callers supply only
 * the settings they need, by name.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.XSFTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.XSFTransform.RecordReader;
using SOLDERA.API.TORLENO.XSFTransform.TSF;
using torsatra.Common.Utility;
using SOLDERABigDataSrv = soldera.bigdata.service.generictransform;
using SOLDERA.XSF.TORLENO.Common.ObjModel.Databag;
using System;
using soldera.bigdata.tools.big;
using SOLDERA.BigData.SLRecords;
using SOLDERA.API.TORLENO.StatementUp;
using Newtonsoft.Json;
using System.Threading;
using SOLDERA.API.TORLENO.ProShape;
using SOLDERA.TORLENO.Loader;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    public interface ITransform
    {
        /// <summary>
        /// Batch sizes and parallel options arrive as strings, while inputFetchSize is a nullable
        /// int; configuration can be given as the string transformConfig or as a built
        /// PuzzleTransformConfig, and the CancellationTokenSource lets the caller stop the run.
        /// </summary>
        void Transform(string inputFolder = null,
                string[] inputFiles = null,
                string outputFolder = null,
                string transformConfig = null,
                PuzzleTransformConfig transformConfigObject = null,
                string outGoingRowCountInBatch = null,
                string outGoingRowTiggerByShapeSize = null,
                string outGoingFileCountInBatch = null,
                string inputParallelOptions = null,
                String outputParallelOptions = null,
                int? inputFetchSize = null,
                CancellationTokenSource cts=null,
                APIExtensionsDTO apiExtensionsDTO = null);
    }
}
