/*
 * Checks an input folder of JSON exports, then runs the parser that writes output files and packs
 * every file in the output root into a zip. TestConnection and Input share state through the
 * static ReadJSON.inputFolder and ReadJSON.errorFlag: the checks set errorFlag to 1 on failure,
 * and Input reads and then clears it. Every message goes through PopupMessage, which raises
 * ExtractorEventHandle. That event needs a subscriber before any call, or raising it throws
 * NullReferenceException. InvokeTask runs Start, Input and Output in that order.
 */
using torsatra.Common.Util;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace soldera.Extractor.Tanium
{
    public class JsonExtractor
    {
        public event ExtractorProgress ExtractorEventHandle;
        public Action<string> PopupMessage;

        public JsonExtractor()
        {
            // PopupMessage is a public field, so callers may replace it; by default it prefixes a
            // line break and reports the text in the Started state.
            PopupMessage = delegate (string message)
            {
                this.ExtractorEventHandle(new ExtractorActionEventArgs("\r\n" + message, ExtractorState.Started));
            };
        }

        public void TestConnection(string inputFolder)
        {
            ReadJSON.inputFolder = inputFolder;
            // The flag is reset at the start of each test. The checks then run in order (path,
            // files, permissions), and the first failure stops the rest.
            ReadJSON.errorFlag = 0;


            if (ReadJSON.inputFolder.Length == 0)
            {
                PopupMessage("Invalid input folder path");

                ReadJSON.errorFlag = 1;
                return;
            }


            if (Directory.Exists(ReadJSON.inputFolder) == false)
            {
                PopupMessage("Invalid input folder path");

                ReadJSON.errorFlag = 1;
                return;
            }

            if (!TestInputFiles())
                return;

            if (!TestAccessRules())
                return;
        }

        /// <summary>
        /// Checks if folder has all required files and if any extra or duplicate file exists
        /// </summary>
        private bool TestInputFiles()
        {
            int requiredFlag = 0;
            String missingFileList = null;

            // Only files directly in the folder are listed, and the extension test is
            // case-sensitive, so "BIOS.JSON" is not counted.
            var files = from p in Directory.EnumerateFiles(ReadJSON.inputFolder)
                        select Path.GetFileName(p);

            files = files.Where(fn => Path.GetExtension(fn) == ".json");

            var model_count = files.Where(fn => Path.GetExtension(fn) == ".json").Select(fn => Path.GetFileNameWithoutExtension(fn)).Count();

            if (model_count == 0)
            {
                PopupMessage("No JSON files in input folder");

                ReadJSON.errorFlag = 1;
                return false;
            }



            // requiredFlag becomes 1 once any file name matches a known model name, compared
            // without regard to case. Every other JSON file name is added to missingFileList with
            // a trailing space. A folder with BIOS.json and notes.json passes; one with only
            // notes.json fails.
            foreach (string modelName in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(modelName);
                if (string.Equals(fileName, "DesktopMonitor", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "VideoController", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "CDROM", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "RecentlyUsedAppsHost", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "PassThrough", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "System", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "OperatingSystem", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "AddRemove", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "BIOS", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "Processor", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "ComputerSystem", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "PCMemory", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "LogicalDisk", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "NetworkAdapter", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else if (string.Equals(fileName, "NetworkAdapterConfigure", StringComparison.OrdinalIgnoreCase))
                    requiredFlag = 1;
                else
                    missingFileList = missingFileList + modelName + " ";
            }

            // The message names the unrecognized files; if every file was unrecognized, that is
            // the whole list.
            if (requiredFlag == 0)
            {
                PopupMessage("Check file name for " + missingFileList + " from instruction guide or invalid file ");

                ReadJSON.errorFlag = 1;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Checks if the Folder has access rule required for the extractor tool
        /// </summary>
        private bool TestAccessRules()
        {
            // Folder ACLs can be read on Windows only; elsewhere listing the files above has
            // already shown the folder is readable.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                PopupMessage("Tested Connection Successfully");
                return true;
            }
            DirectorySecurity dirAcl = Directory.GetAccessControl(ReadJSON.inputFolder);
            if (dirAcl == null)
            {
                PopupMessage("Not enough permission to access input folder");

                ReadJSON.errorFlag = 1;
                return false;
            }

            // Explicit and inherited rules are both included, with identities as SIDs; rules for
            // any identity count, not just the current user's.
            AuthorizationRuleCollection acl = dirAcl.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (acl == null)
            {
                PopupMessage("Not enough permission to access input folder");

                ReadJSON.errorFlag = 1;
                return false;
            }

            Int32 readData = 0;
            // readData ends up reflecting the last rule that carries all Read bits, so a later
            // Allow overrides an earlier Deny and vice versa. For example, [Allow Read, Deny Read]
            // ends at 0 and the test fails.
            foreach (FileSystemAccessRule directoryRight in acl)
            {
                if ((FileSystemRights.Read & directoryRight.FileSystemRights) == FileSystemRights.Read)
                {
                    if (directoryRight.AccessControlType == AccessControlType.Allow)
                    {
                        readData = 1;
                    }

                    else if (directoryRight.AccessControlType == AccessControlType.Deny)
                    {
                        readData = 0;
                    }

                }

            }

            if (readData == 1)
            { PopupMessage("Tested Connection Successfully"); }
            else
            {
                PopupMessage("Not enough permission to access input folder");

                ReadJSON.errorFlag = 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Invokes the tasks required for extraction and computing output
        /// </summary>
        public void InvokeTask(string inputFolder, string configFile, string zipOutput)
        {
            // Start always returns 0, and that key is passed to both Input and Output.
            int sessionKey = Start();// start session - in and out
            Input(sessionKey, inputFolder, configFile, zipOutput);
            Output(sessionKey, zipOutput);

        }

        /// <summary>
        /// start session
        /// </summary>
        /// <returns></returns>
        private int Start()
        {
            int sessionKey = 0; //success = session
            return sessionKey;
        }

        /// <summary>
        /// generates csv files  
        /// </summary>
        private void Input(int sessionKey, string inputFolder, string configFile, string zipOutput)
        {
            ReadJSON.inputFolder = inputFolder;
            // Input repeats the folder checks. On failure it clears errorFlag, so the next run
            // starts clean, and returns without writing anything.
            TestConnection(inputFolder);
            if (ReadJSON.errorFlag == 1)
            {
                ReadJSON.errorFlag = 0;
                return;
            }

            string output = ReadJSON.GetOutputRootUri();

            ExtractorEventHandle(new ExtractorActionEventArgs("\r\nParsing of input files started. Please wait...", ExtractorState.Started));


            ExtractorEventHandle(new ExtractorActionEventArgs("\r\n", ExtractorState.Started));
            // The parser receives the event handler so it can report its own progress.
            ReadJSON.parseToGenerateCSV(ExtractorEventHandle);
            ExtractorEventHandle(new ExtractorActionEventArgs("\r\n", ExtractorState.Started));
            ExtractorEventHandle(new ExtractorActionEventArgs("Parsing Completed. Writing files Started", ExtractorState.Started));
            ExtractorEventHandle(new ExtractorActionEventArgs("\r\n", ExtractorState.Started));

            // The config file is copied unchanged as queries.txt into the output root, so it is
            // zipped along with the generated files.
            string query_file = File.ReadAllText(configFile);
            File.WriteAllText(Path.Combine(output, "queries.txt"), query_file);

            var csvFileNameModelDict = new Dictionary<string, string>();
            csvFileNameModelDict.Add("System", "SystemModel");
            csvFileNameModelDict.Add("GS_OPERATING_SYSTEM", "OperatingSystemModel");
            csvFileNameModelDict.Add("AddRemove_AH", "AddRemove_AH");
            csvFileNameModelDict.Add("AddRemove_AU", "AddRemove_AU");
            csvFileNameModelDict.Add("GS_PC_BIOS", "BIOSModel");
            csvFileNameModelDict.Add("GS_PROCESSOR", "ProcessorModel");
            csvFileNameModelDict.Add("GS_COMPUTER_SYSTEM", "ComputerSystemModel");
            csvFileNameModelDict.Add("GS_X86_PC_MEMORY", "PCMemoryModel");
            csvFileNameModelDict.Add("GS_CDROM", "CDROMModel");
            csvFileNameModelDict.Add("GS_VIDEO_CONTROLLER", "VideoControllerModel");
            csvFileNameModelDict.Add("GS_LOGICAL_DISK", "LogicalDiskModel");
            csvFileNameModelDict.Add("GS_DESKTOP_MONITOR", "DesktopMonitorModel");
            csvFileNameModelDict.Add("Pass-through_MU_HOST", "PassThroughModel");
            csvFileNameModelDict.Add("GS_CCM_RECENTLY_USED_APPS", "RecentlyUsedAppsModel");
            csvFileNameModelDict.Add("GS_CCM_RECENTLY_USED_APPS_HOST", "RecentlyUsedAppsHostModel");
            csvFileNameModelDict.Add("GS_NETWORK_ADAPTER", "NetworkAdapterModel");
            csvFileNameModelDict.Add("GS_NETWORK_ADAPTER_CONFIGUR", "NetworkAdapterConfigureModel");

            // The zip is disposed even if compression throws. The exception then propagates, and
            // the cleanup below does not run, so the output files remain.
            ZipUtil zipUtil = new ZipUtil(zipOutput);
            try
            {

                // Only files at the top level of the output root are added; subfolders are not.
                var csv_files = System.IO.Directory.GetFiles(output);

                foreach (string filename_with_path in csv_files)
                {
                    ExtractorEventHandle(new ExtractorActionEventArgs(string.Format("\r\nextraction compressing:{0}", filename_with_path), ExtractorState.Compressing));
                    zipUtil.ZipFiles(filename_with_path);
                }
                SOLDERALogger.DEFAULT.Info(String.Format("\r\nExtraction Process Completed. Outputfile generated at " + zipOutput));
            }
            finally
            {
                if (zipUtil != null) zipUtil.Dispose();
            }

            ExtractorEventHandle(new ExtractorActionEventArgs(string.Format("\r\nextraction end compress"), ExtractorState.CompressFinished));

            // Only top-level files are deleted, so Directory.Delete throws IOException if the
            // output root still holds a subfolder.
            foreach (string filename_with_path in Directory.GetFiles(output))
            {
                File.Delete(filename_with_path);
            }

            Directory.Delete(output);


        }

        private void Output(int sessionKey, string zipOutput)//not need to do
        {

        }
    }
}
