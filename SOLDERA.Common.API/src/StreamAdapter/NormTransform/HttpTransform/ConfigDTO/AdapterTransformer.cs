/*
 * Holds preset transform configurations and the argument object for an adapter transform. Both
 * presets keep batch sizes, parallel options and flags as strings. REST2CSVTransform parses the
 * numeric ones with Int32.Parse, so they must stay integer text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.StreamTransform;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform.HttpTransform.ConfigDTO
{
    [Serializable]
    public static class ComputerIDConfig {
        /// <summary>
        /// The field is readonly but the object it holds is not, so changes made through it are
        /// seen by every user of this preset. This preset has no connection, no scripts and no
        /// tables, and sets the path separator to /.
        /// </summary>
        public static readonly ColliderTransform.PuzzleTransformConfig ComputerIDTransformConfig = new ColliderTransform.PuzzleTransformConfig() {
            Connection = null,
            OutGoingRowCountInBatch = "10000",
            OutGoingRowTiggerByShapeSize = "100000",
            OutGoingFileCountInBatch = "20",
            InputParallelOptions = "Auto",
            OutputParallelOptions = "Auto",
            Schema = new ColliderTransform.PuzzleConfig()
            {
                CloseChild = "1",
                PathSeparator = "/",
                CloseSingleElement = "0",
                // Element text value format options.
                TrimNameAtPostRead = "1",
                TrimValueAtPostRead = "1",
            },
            Scripts = new List<ColliderTransform.ScriptConfig>(),
            Mapping = new ColliderTransform.TableClusterConfig()
            {
                Tables = new List<ColliderTransform.TableMapConfig>()
            },
        };
    }

    [Serializable]
    public static class ComputersConfig
    {
        /// <summary>
        /// Unlike the preset above, this one leaves Connection, Scripts and PathSeparator unset and
        /// defines a single table.
        /// </summary>
        public static readonly ColliderTransform.PuzzleTransformConfig ComputerTransformConfig = new ColliderTransform.PuzzleTransformConfig() {
            OutGoingRowCountInBatch = "10000",
            OutGoingRowTiggerByShapeSize = "100000",
            OutGoingFileCountInBatch = "20",
            InputParallelOptions = "Auto",
            OutputParallelOptions = "Auto",
            Schema = new ColliderTransform.PuzzleConfig(){
                CloseChild = "1",
                CloseSingleElement = "0",
                // Element text value format options.
                TrimNameAtPostRead = "1",
                TrimValueAtPostRead = "1",
            },
            Mapping = new ColliderTransform.TableClusterConfig()
            {
                Tables = new List<ColliderTransform.TableMapConfig>() {
                    new ColliderTransform.TableMapConfig() {
                        // The table has a placeholder name and an empty field list.
                        Name = "NONAME",
                        Fields = new List<ColliderTransform.FieldMapConfig>()
                        {}
                    }
                }
            }
        };
    }
}

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    /// <summary>
    /// Plain container of inputs for a transform; all members are public fields with no checks.
    /// </summary>
    public class AdapterTransformArgs
    {
        public String InputFolder;
        public String OutputFolder;
        public String TransformConfig;
        public String InputParallelOptions;
        public String[] InputFiles;
        /// <summary>
        /// Null means no fetch size is given.
        /// </summary>
        public int? InputFetchSize = null;
        public StreamTransform.ConfigDTO.APIExtensionsDTO ApiExtensionsDTO;
    }
}
