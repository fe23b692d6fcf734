/*
 * Holds the arguments the extract transform needs. TransformConfig text, when non-empty, wins over
 * TransformConfigObject. Null numeric and batch fields keep the config's own values.
 */
using SOLDERA.Common.API.StreamAdapter.StreamTransform;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public class PuzzleTransformArgs
    {
        public string InputFolder;
        public string OutputFolder;
        public string TransformConfig;
        public object TransformConfigObject;
        public string OutGoingRowCountInBatch;
        public string OutGoingRowTiggerByShapeSize;
        public string OutGoingFileCountInBatch;
        public string InputParallelOptions;
        public string OutputParallelOptions;
        /// <summary>
        /// Null means no limit; InputFiles, when set, lists the exact inputs.
        /// </summary>
        public int? InputFetchSize;
        public string[] InputFiles;
        public StreamTransform.ConfigDTO.APIExtensionsDTO ApiExtensionsDTO;
    }
}
