/*
 * Loads a transform configuration, overlays the caller's folder, batch and fetch-size settings on
 * it, and passes it to REST2CSVTransform.Transform with the shape and row director maps owned by
 * the transforming instance. CASPER2CSVTransformWithPath reads the configuration from a file path
 * and delegates to a private CASPER2CSVTransform, exposing that instance's maps as its own. The
 * nested static class loads sample configuration XML from a folder located relative to the running
 * assembly. It patches the connection text, then either runs the same REST2CSVTransform path or
 * only checks the connection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Data.Common;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;

namespace SOLDERA.API.TORLENO.CASPERTransform
{
    /// <summary>
    /// Takes the configuration as a file path rather than XML text; every other argument goes
    /// unchanged to an inner CASPER2CSVTransform.
    /// </summary>
    public class CASPER2CSVTransformWithPath : ITransform
    {
        /// <summary>
        /// Created once per wrapper, so directors collected across calls build up in the same two
        /// maps exposed below.
        /// </summary>
        CASPER2CSVTransform transformer = new CASPER2CSVTransform();

        /// <summary>
        /// map of all directors that include shape directors and row directors
        /// </summary>
        public IDictionary<string, ShapeDirector> ShapeDirectorMap
        {
            get { return transformer.ShapeDirectorMap; }
        }

        /// <summary>
        /// Returns the inner transformer's row director map itself, not a copy.
        /// </summary>
        public IDictionary<string, RowDirector> RowDirectorMap
        {
            get { return transformer.RowDirectorMap; }
        }

        public void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null, string transformConfig = null,
                              PuzzleTransformConfig transformConfigObject = null,
                              string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = null,
                               System.Threading.CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            // The file is read here and its text passed on; a null or empty path becomes null,
            // which makes the inner transformer fall back to its built-in configuration.
            transformer.Transform(inputFolder, inputFiles, outputFolder, string.IsNullOrEmpty(transformConfig) ? null : File.ReadAllText(transformConfig), transformConfigObject, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions, inputFetchSize, cts, apiExtensionsDTO);
        }
    }

    /// <summary>
    /// Holds the director maps across calls and turns XML configuration text plus override
    /// arguments into the configuration object used by REST2CSVTransform.
    /// </summary>
    public class CASPER2CSVTransform : ITransform
    {
        /// <summary>
        /// Passed by reference into each Transform call, so whatever REST2CSVTransform adds stays
        /// visible through this field and through the wrapper's property.
        /// </summary>
        public IDictionary<string, ShapeDirector> ShapeDirectorMap = new Dictionary<string, ShapeDirector>();

        public IDictionary<string, RowDirector> RowDirectorMap = new Dictionary<string, RowDirector>();

        // map of all directors that include shape directors and row directors
        public static IDictionary<string, ShapeDirector>  FactorShapeDirectorMap()
        {
            return new Dictionary<string, ShapeDirector>();
        }

        public static IDictionary<string, RowDirector> FactorRowDirectorMap()
        {
            return new Dictionary<string, RowDirector>();
        }

        #region ITransform Members

        public void Transform(string inputFolder = null, string[] inputFiles = null, string outputFolder = null, string transformConfig = null,
                              PuzzleTransformConfig transformConfigObject = null,
                              string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null, string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null, int? inputFetchSize = null,
                               System.Threading.CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            // Starting point when no XML text is given; the assignments below are then written
            // onto the object this property returns.
            var puzzleConfigObject = CASPERComputerIDConfig.CASPERComputerIDTransformConfig;
            // transformConfig here is XML text, not a path; null or empty keeps the default object
            // from the line above.
            if(!string.IsNullOrEmpty(transformConfig))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (StringReader reader = new StringReader(transformConfig))
                using (var xmlReader = System.Xml.XmlReader.Create(reader, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Parse, XmlResolver = null }))
                {
                    puzzleConfigObject = (PuzzleTransformConfig)deserializer.Deserialize(xmlReader);
                }
            }
            // The folder and file settings are always replaced, even by null, while the batch
            // settings below keep the configured value when their argument is null.
            puzzleConfigObject.InputFolder = inputFolder;
            puzzleConfigObject.InputFiles = inputFiles;
            puzzleConfigObject.OutputFolder = outputFolder;
            // For example, a null outGoingFileCountInBatch leaves the value from the XML, while
            // "10" replaces it.
            puzzleConfigObject.OutGoingFileCountInBatch = outGoingFileCountInBatch ?? puzzleConfigObject.OutGoingFileCountInBatch;
            puzzleConfigObject.OutGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize ?? puzzleConfigObject.OutGoingRowTiggerByShapeSize;
            puzzleConfigObject.OutGoingRowCountInBatch = outGoingRowCountInBatch ?? puzzleConfigObject.OutGoingRowCountInBatch;
            // The fetch size is stored as a string: an inputFetchSize of 200 becomes "200", and no
            // value keeps the configured one.
            puzzleConfigObject.InputFetchSize = inputFetchSize.HasValue ? inputFetchSize.Value.ToString() : puzzleConfigObject.InputFetchSize;
            REST2CSVTransform.Transform(puzzleConfigObject, this.ShapeDirectorMap, this.RowDirectorMap, cts, apiExtensionsDTO);
        }
        #endregion

        public static class CASPERPuzzleTransformUnitTest1
        {
            /// <summary>
            /// Climbs from the assembly file's path, appending a parent step each time, until the
            /// directory name is "bin". It then goes two levels above bin, to the parent of the
            /// folder holding bin, and appends the case folder path.
            /// </summary>
            static string GetCasePath()
            {
                string casperTransformDLLPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The loop stops only when a directory named "bin" is reached on the way up.
                while (new DirectoryInfo(casperTransformDLLPath).Name != "bin")
                {
                    casperTransformDLLPath = Path.Combine(casperTransformDLLPath, "..\\");
                }

                string casperTransformPath = Path.Combine(Path.Combine(casperTransformDLLPath, "..\\..\\"), "Portal20140604\\Lab\\ColliderTransform\\XmlTetrisTestCases\\CASPERXmlTestCases");
                return casperTransformPath;
            }

            public static void Test_Transform_CASPERPuzzleTransformConfig()
            {
                var shapeDirectorMap = CASPER2CSVTransform.FactorShapeDirectorMap();
                var rowDirectorMap = CASPER2CSVTransform.FactorRowDirectorMap();
                var casperTransformPath = GetCasePath();
                var deserializer = new XmlSerializer(typeof (PuzzleTransformConfig));
                using (var xmlReader = System.Xml.XmlReader.Create(Path.Combine(casperTransformPath, "outputFolder\\CASPERComputerIDConfig.xml")))
                {
                    var puzzleConfigObject = (PuzzleTransformConfig) deserializer.Deserialize(xmlReader);
                    // Turns the marker sequences in the stored connection text back into "<!" and
                    // "]>", then fills the empty Uri, UserName and Password fields with fixed
                    // values.
                    puzzleConfigObject.Connection = puzzleConfigObject.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>")
                        .Replace("\"Uri\":\"\"", "\"Uri\":\"https://casper01.example:8443\"")
                        .Replace("\"UserName\":\"\"", "\"UserName\":\"svcuser\"")
                        .Replace("\"Password\":\"\"", "\"Password\":\"<password>\"");
                    // The connection text is handed over through InputFolder, which
                    // REST2CSVTransform receives along with the rest of the configuration.
                    puzzleConfigObject.InputFolder = puzzleConfigObject.Connection;
                    puzzleConfigObject.OutputFolder = Path.Combine(casperTransformPath, "outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(puzzleConfigObject, shapeDirectorMap, rowDirectorMap, new System.Threading.CancellationTokenSource(), null);
                }
            }

            /// <summary>
            /// Same flow as the method above, but it reads the configuration from the simulation
            /// folder and fills only the Uri, pointing it at a local port.
            /// </summary>
            public static void Test_Transform_CASPERPuzzleTransformConfig_CASPERHttpsSimulation()
            {
                var shapeDirectorMap = CASPER2CSVTransform.FactorShapeDirectorMap();
                var rowDirectorMap = CASPER2CSVTransform.FactorRowDirectorMap();
                var casperTransformPath = GetCasePath();
                var deserializer = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (var xmlReader = System.Xml.XmlReader.Create(Path.Combine(casperTransformPath, "CASPERHttpsSimulation\\CASPERComputerIDConfig.xml")))
                {
                    var puzzleConfigObject = (PuzzleTransformConfig)deserializer.Deserialize(xmlReader);
                    puzzleConfigObject.Connection = puzzleConfigObject.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>")
                        .Replace("\"Uri\":\"\"", "\"Uri\":\"http://localhost:8021/\"");
                    puzzleConfigObject.InputFolder = puzzleConfigObject.Connection;
                    puzzleConfigObject.OutputFolder = Path.Combine(casperTransformPath, "outputFolder_ComputerID_csv");
                    REST2CSVTransform.Transform(puzzleConfigObject, shapeDirectorMap, rowDirectorMap, new System.Threading.CancellationTokenSource(), null);
                }
            }

            /// <summary>
            /// Only checks the connection described in the sample configuration; no transform is
            /// run and no output is written.
            /// </summary>
            public static void Test_Transform_CASPERPuzzleTransformConfig_CheckConnection()
            {
               var shapeDirectorMap =  CASPER2CSVTransform.FactorShapeDirectorMap();
                var rowDirectorMap = CASPER2CSVTransform.FactorRowDirectorMap();
                var casperTransformPath = GetCasePath();
                XmlSerializer deserializer = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (var xmlReader = System.Xml.XmlReader.Create(Path.Combine(casperTransformPath, "outputFolder\\CASPERComputerIDConfig.xml")))
                {
                    PuzzleTransformConfig puzzleConfigObject = (PuzzleTransformConfig) deserializer.Deserialize(xmlReader);
                    puzzleConfigObject.Connection = puzzleConfigObject.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                    // The callback does nothing, so the outcome depends only on how
                    // CheckConnection itself behaves with this connection text.
                    ConnectionHelper.CheckConnection(puzzleConfigObject.Connection, new Action<object>((conn) =>
                    {
                        return;
                    }));
                }
            }
        }
    }
}
