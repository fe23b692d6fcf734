/*
 * Defines one static PuzzleTransformConfig with batch sizes, parallel settings, schema trimming
 * flags and one field-less table mapping named NONAME, plus a nested test helper that writes that
 * object out as indented XML. The helper climbs from the running assembly's location to the
 * nearest folder named bin, resolves a case folder relative to it, and serializes the config there
 * with XmlSerializer.
 */
using System;
using System.Collections.Generic;


using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
//XLinq
using System.Xml;
//XPath
using System.Xml.Xsl;
using System.Xml.XPath;

using System.IO;
using System.Reflection;

using System.Security.Cryptography.X509Certificates;


using bbf = SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.ColliderTransform;

namespace SOLDERA.API.TORLENO.CASPERTransform
{
    #region CASPER Computers
    [Serializable()]
    public static class CASPERComputersConfig
    {
        /// <summary>
        /// Counts are stored as strings; REST2CSVTransform.Transform runs int.Parse on the three
        /// OutGoing values, so each must remain a valid integer.
        /// </summary>
        public static readonly PuzzleTransformConfig TORLENOPuzzleTransformConfig_SpecTuning = new PuzzleTransformConfig()
        {
            OutGoingRowCountInBatch = "10000",
            OutGoingRowTiggerByShapeSize = "100000",
            OutGoingFileCountInBatch = "20",
            InputParallelOptions = "Auto",
            OutputParallelOptions = "Auto",
            Schema = new PuzzleConfig()
            {
                CloseChild = "1",
                CloseSingleElement = "0",
                TrimNameAtPostRead = "1",
                TrimValueAtPostRead = "1",
            },
            Mapping = new TableClusterConfig()
            {
                Tables = new List<TableMapConfig>()
                {
                    new TableMapConfig()
                    {
                        Name = "NONAME",
                        Fields = new List<FieldMapConfig>()
                        {
                        }
                    }
                }
            },
        };

        public static class CASPERComputersConfigUnitTest1
        {
            static string GetCasePath()
            {
                var pathBin1 = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Each pass appends ..\ to climb one level, and DirectoryInfo resolves the
                // combined path before Name is read.
                while (new DirectoryInfo(pathBin1).Name != "bin")
                    pathBin1 = Path.Combine(pathBin1, @"..\");
                // From bin, two more levels up reach the root above the case-folder tree.
                return Path.Combine(Path.Combine(pathBin1, @"..\..\"), @"Portal20140604\Lab\TetrisTransform\XmlTetrisTestCases\CASPERXmlTestCases");
            }

            public static void Test_XmlSerializer_TORLENOPuzzleTransformConfig_SpecTuning()
            {
                string casePath = GetCasePath();
                var serializer = new XmlSerializer(typeof(PuzzleTransformConfig));
                // The outputFolder subfolder must already exist, because XmlWriter.Create does not
                // create directories.
                using (XmlWriter writer = XmlWriter.Create(Path.Combine(casePath, @"outputFolder\CASPERComputersConfig.xml"), new XmlWriterSettings() { Indent = true }))
                    serializer.Serialize(writer, CASPERComputersConfig.TORLENOPuzzleTransformConfig_SpecTuning);
            }
        }

    }
    #endregion
}
