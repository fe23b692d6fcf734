/*
 * Runs an XML-configured extract by resolving a config, overriding its folders and batch settings,
 * and handing it with the director maps to GZip2CSVTransform. The static helpers supply macro
 * substitutions and empty director maps.
 */
using System.IO;
using System.Xml;
using System;
using System.Collections.Generic;
using SOLDERA.Common.API.StreamAdapter.StreamTransform;
using System.Threading;
using SOLDERA.Common.API.StreamAdapter;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.PuzzleBox;

namespace SOLDERA.Common.API.StreamAdapter.StreamTransform
{
    public class XmlPuzzleTransform : ITransform
    {
        /// <summary>
        /// Substitutes the fixed macro map into config text via MacroMapHelper; LogWriteLine01 maps
        /// to null.
        /// </summary>
        public static string ReplaceConfigMacro(string configText) {
            return MacroMapHelper.ReplaceConfigMacro(configText,
            new Dictionary<string, string> { 
                { "ColliderAssembly01","MsNet4_MOVEUP.Portal20140604.dll" },
                {"ColliderNamespace01","MsNet4_MOVEUP.Portal20140604.Lab"},
                {"LogWriteLine01",null}
            });
        }

        /// <summary>
        /// Config precedence: parsed non-empty transformConfig text, then transformConfigObject,
        /// then the built-in NormPuzzleTransformConfig_SpecTuning.
        /// </summary>
        public virtual void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null,
            string transformConfig = null, PuzzleTransformConfig transformConfigObject = null,
            string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null,
            string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = default(int?), CancellationTokenSource cts = null,
            StreamTransform.ConfigDTO.APIExtensionsDTO apiExtensionsDTO = null) {
            cts = cts ?? new System.Threading.CancellationTokenSource();
            var config = transformConfigObject ?? NormPuzzleTransformConfig.NormPuzzleTransformConfig_SpecTuning;
            if (!string.IsNullOrEmpty(transformConfig)) {
                using (var reader = XmlReader.Create(new StringReader(transformConfig))) {
                    config = PuzzleTransformConfigHelper.GetPuzzleTransformConfig(reader);
                }
            }
            config.Connection = config.Connection.Replace(@"/**<!*/", "<!").Replace(@"/**]>*/", "]>");
            // Folders and input files are always overwritten, even with null.
            config.InputFolder = inputFolder;
            config.InputFiles = inputFiles;
            config.OutputFolder = outputFolder;
            // Batch settings keep the config's values unless an argument is given.
            config.OutGoingFileCountInBatch = outGoingFileCountInBatch ?? config.OutGoingFileCountInBatch;
            config.OutGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize ?? config.OutGoingRowTiggerByShapeSize;
            config.OutGoingRowCountInBatch = outGoingRowCountInBatch ?? config.OutGoingRowCountInBatch;
            // Stored as text, so a fetch size of 50 becomes "50".
            config.InputFetchSize = inputFetchSize.HasValue ? inputFetchSize.Value.ToString() : config.InputFetchSize;
            GZip2CSVTransform.GZipTransform(config, ShapeDirectorMap, RowDirectorMap, cts, apiExtensionsDTO);
        }
        /// <summary>
        /// Instance maps passed to the gzip transform; callers fill them before calling Transform.
        /// </summary>
        public IDictionary<string, ShapeDirector> ShapeDirectorMap = new Dictionary<string, ShapeDirector>();
        public IDictionary<string, RowDirector> RowDirectorMap = new Dictionary<string, RowDirector>();

        /// <summary>
        /// Each call returns a new empty dictionary, so copying it adds no entries.
        /// </summary>
        public static IDictionary<string, ShapeDirector> FactorShapeDirectorMap() {
            return new Dictionary<string, ShapeDirector> {
            };
        }

        public static IDictionary<string, RowDirector> FactorRowDirectorMap() {
            return new Dictionary<string, RowDirector> {
            };
        }
    }
}
