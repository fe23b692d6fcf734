/*
 * Defines the XML-serialized settings for one transform run and a hand-run check that writes a
 * sample of them to disk. Scalar settings are attributes kept as strings, so parsing such as
 * InputFetchSize's integer happens later in Transform, while Mapping carries the adapter
 * selection. The nested test class holds a fixed sample config and serializes it with indentation
 * into a case folder beside the assembly.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;
using System.Reflection;
using System.IO;

using SOLDERA.API.TORLENO;
using SOLDERA.Logging;
using SOLDERA.API.TORLENO.XSFHelper;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    public class DocAdapterTransformConfig
    {
        [XmlAttribute("InputFolder")]  public string InputFolder;
        [XmlAttribute("OutputFolder")]  public string OutputFolder;
        [XmlAttribute("TransParallelOptions")]  public string TransParallelOptions;
        [XmlAttribute("InputFetchSize")] public string InputFetchSize;
        [XmlAttribute("TransParallelOptions_EXPRESS")]  public string TransParallelOptions_EXPRESS;


        /// <summary>
        /// Having no attribute, this array is written by XmlSerializer as an InputFiles element
        /// with one child element per file name; a null array is left out.
        /// </summary>
        public string[] InputFiles;

        /// <summary>
        /// Initialized so a config lacking a Mapping element still has an empty Names list; its
        /// Routes and Types stay null, though, and Transform's registry lookups need both set.
        /// </summary>
        [XmlElement] 
        public DocAdapterConfig Mapping = new DocAdapterConfig();



        public static class DocAdapterTransformConfigUnitTest1
        {
            /// <summary>
            /// Routes and Types match the test registry keys in DocAdapterTransform's test class,
            /// and every Source is distinct, as ToOptDictionary requires. Each Adapter string
            /// starts with a registered adapter name; any words after it stay in the same string
            /// for XmlAdapter to interpret. Folders and InputFiles are left unset here.
            /// </summary>
            public static readonly DocAdapterTransformConfig Test_TransformConfig = new DocAdapterTransformConfig()
            {
                TransParallelOptions = "Auto",
                Mapping = new DocAdapterConfig()
                {
                    Routes = "TestAdapterByRoutes",
                    Types = "TestAdapterByTypes",
                    Names = new List<NameAdapterConfig>()
                    {
                        new NameAdapterConfig{ Source = "xml", Adapter = "TestDocumentAdapter" },
                        new NameAdapterConfig{ Source = "applicationdata", Adapter = "TestReplaceApplicationdataAdapter" },
                        new NameAdapterConfig{ Source = "filedata", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "storedfiles", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "users", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "applicationusage", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "hwUserData", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "hwAssetDeviceType", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "hwAssetUserFullName", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "cfgStoredFiles", Adapter = "SkipElementAndInnerAdapter" },
                        new NameAdapterConfig{ Source = "hardwaredata", Adapter = "ReplaceElementNameAdapter HWD" },
                        new NameAdapterConfig{ Source = "hwAssetTag", Adapter = "ReplaceElementTextWithStatusAdapter ACME000{0} @hostID" },
                        new NameAdapterConfig{ Source = "hwIPHostName", Adapter = "ReplaceElementTextWithStatusAdapter ACME000{0} @hostID" },
                        new NameAdapterConfig{ Source = "hwNICDNSName", Adapter = "ReplaceElementTextWithStatusAdapter ACME000{0}.ACMEDOMAIN.COM @hostID" },
                        new NameAdapterConfig{ Source = "processedscanfile", Adapter = "ReplaceElementTextWithStatusAdapter ACME000{0} @hostID" },
                        new NameAdapterConfig{ Source = "hwLocalMachineID", Adapter = "ReplaceElementTextWithStatusAdapter ACME000{0} @hostID" },
                    }
                }
            };

            private static string GetCasePath()
            {
                var path = Assembly.GetExecutingAssembly().Location;
                // Resolves to the same case folder as DocAdapterTransform's test helper, relative
                // to the folder holding the assembly.
                return Path.Combine(Path.Combine(path, "..\\"), "SOLDERA.API.TORLENO\\XSFTransform\\XmlAdapterTestCases");
            }
            public static void CreateNewFolder(string path)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            public static void Test_XmlSerializer_Test_TransformConfig()
            {
                var caseFolder = GetCasePath();
                // XmlWriter.Create does not create directories, so outputFolder has to exist
                // before the writer opens the file.
                CreateNewFolder(Path.Combine(caseFolder, "outputFolder"));

                var serializer = new XmlSerializer(typeof(DocAdapterTransformConfig));
                using (var writer = XmlWriter.Create(
                    Path.Combine(caseFolder, "outputFolder\\AdapterConfig.xml"),
                    new XmlWriterSettings() { Indent = true }
                    ))
                {
                    // Produces a file that can serve as the AdapterConfig.xml read by the baseline
                    // transform test once it is placed in inputFolder.
                    serializer.Serialize(writer, Test_TransformConfig);
                }
            }
        }
    }
}
