/*
 * Resolves a transform configuration, applies the caller's arguments over it, and hands it to
 * either the GZip-to-CSV or the REST-to-CSV transform. The configuration comes from
 * transformConfigObject, or else from the built-in default. A non-empty transformConfig XML string
 * replaces either one. The Connection string is decoded as JSON, and the presence of a Uri member
 * decides which transform runs. Both transforms receive the ShapeDirectorMap and RowDirectorMap
 * inherited from the base class, the same token source and the API extensions.
 */
namespace SOLDERA.Common.API.StreamAdapter.NormTransform.FileTransform {
    using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
    using SOLDERA.Common.API.StreamAdapter.NormTransform.HttpTransform;
    using SOLDERA.Common.API.StreamAdapter.StreamTransform;
    using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
    using System;
    using System.Security;
    using System.Web.Helpers;
    using System.Xml;
    using SOLDERA.Common.API.StreamAdapter.APITransform;
    public class FilePuzzleTransform : XmlPuzzleTransform
    {
        public override void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null, string transformConfig = null, PuzzleTransformConfig transformConfigObject = null, string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = null, System.Threading.CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            // Creates a token source when none is passed, so the downstream transforms always
            // receive a non-null one.
            cts = cts ?? new System.Threading.CancellationTokenSource();
            PuzzleTransformConfig puzzleTransformConfig = transformConfigObject ?? NormPuzzleTransformConfig.NormPuzzleTransformConfig_SpecTuning;
            // The XML string wins over both transformConfigObject and the default when both are
            // given.
            if (!string.IsNullOrEmpty(transformConfig))
            {
                using (XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(transformConfig)))
                {
                    puzzleTransformConfig = SOLDERA.Common.API.StreamAdapter.APITransform.PuzzleTransformConfigHelper.GetPuzzleTransformConfig(xmlReader);
                }
            }
            puzzleTransformConfig.Connection = puzzleTransformConfig.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
            // These three fields are always overwritten, even with null, unlike the batch settings
            // below.
            puzzleTransformConfig.InputFolder = inputFolder;
            puzzleTransformConfig.InputFiles = inputFiles;
            puzzleTransformConfig.OutputFolder = outputFolder;
            // These batch settings change only when the caller passes a non-null value; otherwise
            // the configured value stays.
            puzzleTransformConfig.OutGoingFileCountInBatch = outGoingFileCountInBatch ?? puzzleTransformConfig.OutGoingFileCountInBatch;
            puzzleTransformConfig.OutGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize ?? puzzleTransformConfig.OutGoingRowTiggerByShapeSize;
            puzzleTransformConfig.OutGoingRowCountInBatch = outGoingRowCountInBatch ?? puzzleTransformConfig.OutGoingRowCountInBatch;
            // The config stores the fetch size as text, so an int of 500 becomes "500".
            puzzleTransformConfig.InputFetchSize = inputFetchSize != null ? inputFetchSize.Value.ToString() : puzzleTransformConfig.InputFetchSize;
            // Json.Decode returns null for a null or empty connection string.
            dynamic nConnection = Json.Decode(puzzleTransformConfig.Connection);
            string baseUrl = null;
            try
            {
                // Reading Uri throws when the decoded value is null or has no Uri member. The
                // empty catch then leaves baseUrl null.
                baseUrl = ((string)nConnection.Uri);
            }
            catch
            {
            }
            // A missing or empty Uri selects the GZip transform, and any other value selects the
            // REST transform.
            if (string.IsNullOrEmpty(baseUrl))
            {
                SOLDERA.Common.API.StreamAdapter.StreamTransform.GZip2CSVTransform.GZipTransform(puzzleTransformConfig, ShapeDirectorMap, RowDirectorMap, cts, apiExtensionsDTO);
            }
            else
            {
                SOLDERA.Common.API.StreamAdapter.NormTransform.HttpTransform.REST2CSVTransform.Transform(puzzleTransformConfig, ShapeDirectorMap, RowDirectorMap, cts, apiExtensionsDTO);
            }
        }
    }
}
