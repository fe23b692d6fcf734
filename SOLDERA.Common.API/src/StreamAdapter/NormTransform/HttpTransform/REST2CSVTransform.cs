/*
 * Runs one transform from a PuzzleTransformConfig. It first empties the input-exception folder,
 * then converts the config's string settings into typed values. It hands these, together with the
 * director maps, to Http2TableCsv.XmlTetris.RESTful2CSV. apiExtensionsDTO must not be null, as it
 * is read before anything else.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBox;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;

using System.Threading;
using System.Collections;
using System.Net.Http;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform.HttpTransform
{
    public class REST2CSVTransform
    {
        public static void Transform(ColliderTransform.PuzzleTransformConfig config, IDictionary<string, ShapeDirector> shapeDirectorMap, IDictionary<string, RowDirector> rowDirectorMap, CancellationTokenSource cts, StreamTransform.ConfigDTO.APIExtensionsDTO apiExtensionsDTO)
        {
            // When a folder path is set, the folder is created if missing and its top-level files
            // are deleted, so each run starts without files left by earlier runs. Subfolders are
            // kept.
            if (!String.IsNullOrEmpty(apiExtensionsDTO.PathInputException)) {
                if (!Directory.Exists(apiExtensionsDTO.PathInputException))
                {
                    Directory.CreateDirectory(apiExtensionsDTO.PathInputException);
                }
                var inputexceptionfiles = Directory.GetFiles(apiExtensionsDTO.PathInputException);
                foreach (var inputexceptionfile in inputexceptionfiles)
                {
                    File.Delete(inputexceptionfile);
                }
            }

            var inputFolder = config.InputFolder;
            var inputFiles = config.InputFiles;
            var outputFolder = config.OutputFolder;
            // Passed as a delegate, so the mapping is converted only when RESTful2CSV calls it,
            // and again on each call.
            Func<AbstractCollider.TableClusterConfig> tableClusterConfig = () => ColliderTransform.TableClusterConfig.ToOptConfig(config.Mapping, shapeDirectorMap, rowDirectorMap, config.Scripts);
            var puzzleConfig = ColliderTransform.PuzzleConfig.ToOptConfig(config.Schema);
            // Int32.Parse throws on null or non-integer text; the presets supply 10000, 100000 and
            // 20.
            var rowCountInBatch = Int32.Parse(config.OutGoingRowCountInBatch);
            var rowTriggerByShapeSize = Int32.Parse(config.OutGoingRowTiggerByShapeSize);
            var fileCountInBatch = Int32.Parse(config.OutGoingFileCountInBatch);
            // The cancellation source is passed along with the option string and its _EXPRESS
            // variant.
            var puzzleInputParallelOptions = StatementUp.SuggestionsHelper.RecommendParallelOptions(config.InputParallelOptions, config.InputParallelOptions_EXPRESS, cts);
            var puzzleOutputParallelOptions = StatementUp.SuggestionsHelper.RecommendParallelOptions(config.OutputParallelOptions, config.OutputParallelOptions_EXPRESS, cts);
            // Null or empty text gives null; any other text must parse as an integer, so "500"
            // gives 500.
            int? inputFetchSize = (config.InputFetchSize != null && config.InputFetchSize != "") ? (int?)Int32.Parse(config.InputFetchSize) : (int?)null;
            Http2TableCsv.XmlTetris.RESTful2CSV(
                                    inputFolder,
                                    inputFiles,
                                    outputFolder,
                                    tableClusterConfig,
                                    puzzleConfig,
                                    rowCountInBatch, rowTriggerByShapeSize, fileCountInBatch,
                                    puzzleInputParallelOptions, puzzleOutputParallelOptions, inputFetchSize,
                                    null);
        }
    }
}
