/*
 * Declares one transform entry point whose parameters are all optional: input and output
 * locations, configuration as text or object, batching thresholds, parallel options, fetch size,
 * cancellation and API extensions.
 */
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using System.Threading;

namespace SOLDERA.Common.API.StreamAdapter.ColliderTransform
{
    public interface ITransform
    {
        void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null, string transformConfig = null, PuzzleTransformConfig transformConfigObject = null, string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = null, CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null);
    }

}
