/*
 * Top-level settings for one transform run, read from and written to XML with XmlSerializer. Batch
 * sizes, folders and parallel options stay as attribute text, and the connection string travels as
 * a Connection element through ConnectionNode. Mapping, Schema and Scripts nest the table, shape
 * and script configs; Mapping and Schema start as empty objects, so a document without them still
 * gives non-null members. A nested static class builds a sample config and serializes it to a
 * file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.ColliderTransform
{
    [Serializable]
    public class PuzzleTransformConfig
    {
        /// <summary>
        /// Kept out of XML directly; ConnectionNode is the serialized form, its getter building a
        /// node from this string and its setter copying back the node's Value.
        /// </summary>
        [XmlIgnore]
        public string Connection;

        /// <summary>
        /// Like the other sizes below, kept as text exactly as written, e.g. "10000" in the sample
        /// config.
        /// </summary>
        [XmlAttribute]
        public string OutGoingRowCountInBatch;

        [XmlAttribute]
        public string OutGoingRowTiggerByShapeSize;

        [XmlAttribute]
        public string OutGoingFileCountInBatch;

        [XmlAttribute]
        public string InputFolder;

        [XmlAttribute]
        public string OutputFolder;

        [XmlAttribute]
        public string InputParallelOptions;

        [XmlAttribute]
        public string OutputParallelOptions;

        [XmlAttribute]
        public string InputFetchSize;

        #region for undevel
        [XmlAttribute]
        public string InputParallelOptions_EXPRESS;

        [XmlAttribute]
        public string OutputParallelOptions_EXPRESS;
        #endregion

        /// <summary>
        /// With no attribute, XmlSerializer writes this array as a child element holding one string
        /// item per file name.
        /// </summary>
        public string[] InputFiles;

        [XmlElement("Connection")]
        public XmlNode ConnectionNode
        {
            get
            {
                return EncodingHelper.FactorCDATANode(Connection);
            }
            set
            {
                this.Connection = value.Value;
            }
        }

        [XmlElement]
        public TableClusterConfig Mapping=new TableClusterConfig();

        [XmlElement]
        public PuzzleConfig Schema=new PuzzleConfig();

        [XmlArray]
        public List<ScriptConfig> Scripts = new List<ScriptConfig>();

        /// <summary>
        /// Helpers that produce a sample XML file from a fixed config rather than checking any
        /// result.
        /// </summary>
        public static class PuzzleTransformConfigUnitTest1
        {
            /// <summary>
            /// Walks upward from the executing assembly's file path, appending one parent step each
            /// time, until the resolved directory is named bin, then goes two levels above bin and
            /// into a fixed case folder.
            /// </summary>
            private static string GetCasePath()
            {
                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                while (new System.IO.DirectoryInfo(assemblyPath).Name != "bin")
                {
                    assemblyPath = System.IO.Path.Combine(assemblyPath, "..\\");
                }
                return System.IO.Path.Combine(System.IO.Path.Combine(assemblyPath, "..\\..\\"), "Portal20140604\\Lab\\XSFTransform\\XmlTetrisTestCases");
            }

            /// <summary>
            /// Sample config with three tables of three fields each; unset attributes such as the
            /// folders stay null and are left out of the serialized XML.
            /// </summary>
            public static readonly PuzzleTransformConfig Test_TORLENOExtractor_Full_TransformConfig = new PuzzleTransformConfig
            {
                OutGoingRowCountInBatch = "10000",
                OutGoingRowTiggerByShapeSize = "100000",
                OutGoingFileCountInBatch = "20",
                InputParallelOptions = "Auto",
                OutputParallelOptions = "Auto",

                Schema = new PuzzleConfig
                {
                    CloseChild = "1",
                    CloseSingleElement = "1",
                },

                Mapping = new TableClusterConfig
                {
                    Tables = new List<TableMapConfig>()
                        {
                            new TableMapConfig
                            {
                                Name="Test_MultiInputMultiOutput_FieldSetGroup01_01_XSF",
                                Fields=new List<FieldMapConfig>
                                {
                                    new FieldMapConfig{Source="hwCPUStepping",Desire="CPUStepping"},
                                    new FieldMapConfig{Source="hwCPUCacheDescription",Desire="CPUCacheDescripe"},
                                    new FieldMapConfig{Source="hwCPUPhysicalId",Desire="CPUPhysicalId"},
                                }

                            },

                            new TableMapConfig
                            {
                                Name="Test_MultiInputMultiOutput_FieldSetGroup01_02_XSF",
                                Fields=new List<FieldMapConfig>
                                {
                                    new FieldMapConfig{Source="hwCPUPhysicalId",Desire="CPUPhysicalId"},
                                    new FieldMapConfig{Source="hwCPUType@value",Desire="CPUType"},
                                    new FieldMapConfig{Source="hwAssetUserFullName",Desire="AssetUserFullName"},
                                }

                            },

                            new TableMapConfig
                            {
                                Name="Test_MultiInputMultiOutput_FieldSetGroup01_03_XSF",
                                Fields=new List<FieldMapConfig>
                                {
                                    new FieldMapConfig{Source="hwOSLocaleData",Desire="OSLocaleData"},
                                    new FieldMapConfig{Source="hwOSEnvironmentValue",Desire="OSEnvironmentValue"},
                                    new FieldMapConfig{Source="hwOSInstalledAppVersion",Desire="OSInstalledAppVersion"},
                                }

                            },

                        }
                }
            };

            /// <summary>
            /// Serializes the sample into outputFolder\PuzzleConfig.xml under the case folder with
            /// indentation; disposing the writer at the end of the using flushes the file.
            /// </summary>
            public static void Test_XmlSerializer_Test_TORLENOExtractor_Full_TransformConfig()
            {
                var casePath = PuzzleTransformConfigUnitTest1.GetCasePath();
                XmlSerializer xs1 = new XmlSerializer(typeof(PuzzleTransformConfig));
                using (var xw = XmlWriter.Create(System.IO.Path.Combine(casePath, "outputFolder\\PuzzleConfig.xml"), new XmlWriterSettings { Indent = true }))
                    xs1.Serialize(xw, PuzzleTransformConfigUnitTest1.Test_TORLENOExtractor_Full_TransformConfig);
            }
        }
    }
}
