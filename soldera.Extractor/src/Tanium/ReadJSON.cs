namespace soldera.Extractor.Tanium
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Newtonsoft.Json;
    using torsatra.Common.IO;

    /// <summary>
    /// Reads the Tanium JSON export files of the input folder (System.json, AddRemove.json, ...)
    /// into the model classes and writes one CSV file per model table into the output root.
    /// A file is a root array of objects, or one object per line (see JsonTreeHelper); each value
    /// fills the model property of the same name, case ignored.
    /// </summary>
    internal static class ReadJSON
    {
        /// <summary>
        /// Folder holding the JSON files, set by JsonExtractor before each run.
        /// </summary>
        public static string inputFolder;

        /// <summary>
        /// Set to 1 by JsonExtractor when the input folder fails its test.
        /// </summary>
        public static int errorFlag;

        /// <summary>
        /// Input file name to the CSV name and model of each table its objects fill.
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, Type>[]> tables = new Dictionary<string, Tuple<string, Type>[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "System", new[] { Tuple.Create("System", typeof(SystemModel)) } },
            { "OperatingSystem", new[] { Tuple.Create("GS_OPERATING_SYSTEM", typeof(OperatingSystemModel)) } },
            { "AddRemove", new[] { Tuple.Create("AddRemove_AH", typeof(AddRemove_AH)), Tuple.Create("AddRemove_AU", typeof(AddRemove_AU)) } },
            { "BIOS", new[] { Tuple.Create("GS_PC_BIOS", typeof(BIOSModel)) } },
            { "Processor", new[] { Tuple.Create("GS_PROCESSOR", typeof(ProcessorModel)) } },
            { "ComputerSystem", new[] { Tuple.Create("GS_COMPUTER_SYSTEM", typeof(ComputerSystemModel)) } },
            { "PCMemory", new[] { Tuple.Create("GS_X86_PC_MEMORY", typeof(PCMemoryModel)) } },
            { "CDROM", new[] { Tuple.Create("GS_CDROM", typeof(CDROMModel)) } },
            { "VideoController", new[] { Tuple.Create("GS_VIDEO_CONTROLLER", typeof(VideoControllerModel)) } },
            { "LogicalDisk", new[] { Tuple.Create("GS_LOGICAL_DISK", typeof(LogicalDiskModel)) } },
            { "DesktopMonitor", new[] { Tuple.Create("GS_DESKTOP_MONITOR", typeof(DesktopMonitorModel)) } },
            { "PassThrough", new[] { Tuple.Create("Pass-through_MU_HOST", typeof(PassThroughModel)) } },
            { "RecentlyUsedAppsHost", new[] { Tuple.Create("GS_CCM_RECENTLY_USED_APPS", typeof(RecentlyUsedAppsModel)), Tuple.Create("GS_CCM_RECENTLY_USED_APPS_HOST", typeof(RecentlyUsedAppsHostModel)) } },
            { "NetworkAdapter", new[] { Tuple.Create("GS_NETWORK_ADAPTER", typeof(NetworkAdapterModel)) } },
            { "NetworkAdapterConfigure", new[] { Tuple.Create("GS_NETWORK_ADAPTER_CONFIGUR", typeof(NetworkAdapterConfigureModel)) } },
        };

        /// <summary>
        /// Work folder in the temp folder that the CSV files are written to; created when missing.
        /// </summary>
        public static string GetOutputRootUri()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SOLDERA_Tanium")).FullName;
        }

        /// <summary>
        /// Parses each JSON file of the input folder whose name is a known model file and writes
        /// its tables; other files are left alone. Rows a model counts as equal are written once.
        /// </summary>
        public static void parseToGenerateCSV(ExtractorProgress progress)
        {
            foreach (string file in Directory.GetFiles(inputFolder, "*.json"))
            {
                Tuple<string, Type>[] fileTables;
                if (!tables.TryGetValue(Path.GetFileNameWithoutExtension(file), out fileTables))
                {
                    continue;
                }

                progress(new ExtractorActionEventArgs("\r\nParsing " + Path.GetFileName(file), ExtractorState.ExportStarted));
                var rows = fileTables.Select(t => new HashSet<object>()).ToArray();
                object[] current = null;
                using (var read = new StreamReader(file, Encoding.UTF8))
                {
                    JsonTreeHelper.Read(read, () => new StreamReader(file, Encoding.UTF8), (reader, path) =>
                    {
                        // dates stay the text the file holds
                        reader.DateParseHandling = DateParseHandling.None;
                        if (JsonTreeHelper.IsElementReadEndInRootArray(reader, path))
                        {
                            var done = current;
                            current = null;
                            // an object cut by a read error is skipped with the rest the reader skips
                            if (done != null && !path.EndsWith("..EndOfRootArrayByException"))
                            {
                                for (int i = 0; i < rows.Length; i++)
                                {
                                    rows[i].Add(done[i]);
                                }
                            }
                        }
                        else if (JsonTreeHelper.IsElementInStatusOfReadValue(reader))
                        {
                            current = current ?? fileTables.Select(t => Activator.CreateInstance(t.Item2)).ToArray();
                            string name = path.Substring(path.LastIndexOf('.') + 1);
                            foreach (object model in current)
                            {
                                PropertyInfo property = model.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                                if (property != null)
                                {
                                    property.SetValue(model, Convert.ChangeType(reader.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
                                }
                            }
                        }
                    });
                }

                for (int i = 0; i < fileTables.Length; i++)
                {
                    var properties = fileTables[i].Item2.GetProperties();
                    var lines = rows[i].Select(model => Line(properties.Select(p => p.GetValue(model, null)))).Distinct().ToList();
                    File.WriteAllLines(Path.Combine(GetOutputRootUri(), fileTables[i].Item1 + ".csv"), new[] { Line(properties.Select(p => p.Name)) }.Concat(lines), Encoding.UTF8);
                    progress(new ExtractorActionEventArgs("\r\n" + fileTables[i].Item1 + ".csv: " + lines.Count + " rows", ExtractorState.ExportFinished, lines.Count));
                }
            }
        }

        private static string Line(IEnumerable<object> cells)
        {
            var row = new FTRow();
            row.AddRange(cells.Select(c => Convert.ToString(c, CultureInfo.InvariantCulture)).ToArray());
            return new FTFormatter { Delimiter = ",", TextQualifier = "\"" }.Encode(row);
        }
    }
}
