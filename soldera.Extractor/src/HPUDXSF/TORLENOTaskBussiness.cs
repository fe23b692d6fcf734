/*
 * Runs TORLENO extraction and write-back for numbered sessions, each with its own work folders
 * under workFolderRoot. Start hands out a session id from a counter shared by all instances. Input
 * builds a file-trans task, points it at the session's source-copy and extract folders, extracts
 * from the source and passes the extract folder to GenerateQueriesTxt. Output builds a new task,
 * writes back using the source-copy and overwrite folders, then deletes all three folders. Callers
 * use the same session id for Start, Input and Output, in that order.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.NormTransform;
using SOLDERA.API.TORLENO;
using soldera.Extractor.I18N;

namespace soldera.Extractor.HPUDXSF
{
    /// <summary>
    /// Extractor's task entry to treat with TORLENO slate.
    /// Its thread safe.
    /// </summary>
    public class TORLENOTaskBussiness
    {
        private Func<String, String> readXMLResource;
        private string workFolderRoot;

        /// <summary>
        /// Helps model the domain data as to work for external proposes, e.g. as to Inpput/Output.
        /// </summary>
        public static PuzzleTransformConfig FactorConfig(
            IBussinessService bussinessService, string apiPuzzleConfig,
            APITaskDTO apiTaskDTO, Func<String, String> replaceConfigMacro)
        {
            // Path.Combine with a single element returns it unchanged, so apiPuzzleConfig is read
            // as given, has its macros replaced and is then parsed.
            using (XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(replaceConfigMacro(System.IO.File.ReadAllText(System.IO.Path.Combine(new[] { apiPuzzleConfig }))))))
            {
                // Only an XSFFileSource is passed on as the source; any other source is replaced
                // by an empty object.
                return XSFTaskBussiness.ReadConfigWithConnection(bussinessService, xmlReader, apiTaskDTO, apiTaskDTO.Source is torsatra.Common.DTO.Jober.DataSource.XSFFileSource ? apiTaskDTO.Source : new { });
            }
        }

        /// <summary>
        /// Helps FileTransTask work for this task insteads.
        /// Its thread safe.
        /// </summary>
        private IFileTransTask FactorTORLENOFileTransTask(APITaskDTO apiTaskDTO)
        {
            // The transform is initialised again every time a task is built.
            XSFTetris.InitTransform();

            // The host id, application, release id and package name fillers all return null. The
            // remote id filler hands the three parts of its tuple to the shared-folder helper. The
            // basic name reader returns the puzzle config text.
            XSFTransProvider norProv = new XSFTransProvider(
                /* hostidFiller */(hostIdCmdTemplate, guid) =>
                {
                    return null;
                },
                /* applicationFiller */(applicationCmdTemplate, hostId) =>
                {
                    return null;
                },
                /* releaseIdFiller */(releaseIdCmdTemplate) =>
                {
                    return null;
                },
                /* remoteIdFiller */(path) =>
                {
                    return Util.GeneralResAdapter.RemoteEndpointHelper.TrySharedFolder(path.Item1, path.Item2, path.Item3);
                },
                /* basicNameReader */() =>
                {
                    return readXMLResource(null);
                },
                /* paksNameReader */() =>
                {
                    return null;
                }
                );

            // Every call builds a new activator, so Input, Output and TestConnection share nothing
            // but the work folders on disk.
            return new NormTaskActivator(norProv);
        }

        /// <summary>
        /// Creates the task entry for the given puzzle config and work folder root.
        /// </summary>
        /// <param name="workFolderRoot"></param>
        /// <param name="replaceConfigMacro"></param>
        public TORLENOTaskBussiness(string _HPUDXSFPuzzleConfig, string workFolderRoot, Func<String, String> replaceConfigMacro)
        {
            this.workFolderRoot = workFolderRoot;
            // A null or empty key reads the puzzle config file and replaces its macros. Any other
            // key loads a named resource from the package helper.
            readXMLResource = delegate(String key)
            {
                string resouce;
                if (string.IsNullOrEmpty(key))
                {
                    resouce = replaceConfigMacro(System.IO.File.ReadAllText(_HPUDXSFPuzzleConfig));
                }
                else
                {
                    resouce = soldera.Extractor.Util.DBResAdapter.SOLDERAPackageHelper.GetXMLResource(key);
                }
                //is embedded BOM, remove it
                if (resouce[0] != '<')
                {
                    return resouce.Substring(1);
                }
                return resouce;
            };

        }

        /// <summary>
        /// The counter is static, so ids are unique across all instances until it wraps.
        /// </summary>
        private static int apiTaskIdCounter = 0;
        private static object apiTaskIdCounterMoniter = new object();

        /// <summary>
        /// Its thread safe.
        /// Thread safe scope is rolling among 1 to MAXINT.
        /// </summary>
        private static int FactorNextTaskId()
        {
            lock (apiTaskIdCounterMoniter)
            {
                // This is only true when the counter equals Int32.MaxValue. After Int32.MaxValue
                // has been returned, the next id is therefore 1, so ids run from 1 to
                // Int32.MaxValue.
                if (apiTaskIdCounter > Int32.MaxValue - 1)
                {
                    apiTaskIdCounter = 0;
                }
                return ++apiTaskIdCounter;
            }
        }

        /// <summary>
        /// Starts a new task session and returns its id.
        /// Its thread safe.
        /// </summary>
        public int Start(APITaskDTO apiTaskDTO)
        {
            // The task argument is not used; only a new id is returned.
            return FactorNextTaskId();
        }

        /// <summary>
        /// Good for testing for connectivity of a specified source
        /// </summary>
        public string TestConnection(APITaskDTO apiTaskDTO)
        {
            IFileTransTask fileTransTask = FactorTORLENOFileTransTask(apiTaskDTO);
            return fileTransTask.TestConnection(new RESTfulAPITask.BussinessService(), apiTaskDTO.Source);
        }
		
		public string GetWorkPathExtract(int apiSessionId)
		{
			// The folder is created if absent. Input passes it to GenerateQueriesTxt, and
			// InvokeTask zips its files afterwards.
			return GetOrCreateWorkFolder(apiSessionId, "TORLENO_workPathExtract");
		}

        public String Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            IFileTransTask fileTransTask = FactorTORLENOFileTransTask(apiTaskDTO);

            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, "TORLENO_workPathSourceCopy");
            fileTransTask.WorkPathExtract = GetWorkPathExtract(apiSessionId);
			
            // The parsed config is read before extraction and later passed to GenerateQueriesTxt.
            var puzzleConfig = ReadConfigWithConnection();

            SOLDERALog.SOLDERALogger.DEFAULT.Info(Resource.CSVsFromHPUDXSFsBeingExtracted);

		    fileTransTask.Input(apiTaskDTO.Source);
		
            SOLDERALog.SOLDERALogger.DEFAULT.Info(Resource.CSVsFromHPUDXSFsHaveExtracted);

            string workPathExtract = GetWorkPathExtract(apiSessionId);
            NormTaskBussiness.GenerateQueriesTxt(workPathExtract, puzzleConfig, readXMLResource);
            return fileTransTask.WorkPathExtract;
        }

        public void Output(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            IFileTransTask fileTransTask = FactorTORLENOFileTransTask(apiTaskDTO);

            fileTransTask.WorkPathSourceCopy = GetOrCreateWorkFolder(apiSessionId, "TORLENO_workPathSourceCopy");
            fileTransTask.WorkPathOverwrite = GetOrCreateWorkFolder(apiSessionId, "TORLENO_workPathOverwrite");

            SOLDERALog.SOLDERALogger.DEFAULT.Info(Resource.HPUDXSFsBeingWritten);

            fileTransTask.Output(apiTaskDTO.Source);

            SOLDERALog.SOLDERALogger.DEFAULT.Info(Resource.HPUDXSFsHaveWritten);
            
            // All serves as a loop here: each lambda returns true, so every folder and every file
            // in it is visited.
            new[]{"TORLENO_workPathSourceCopy", "TORLENO_workPathExtract", "TORLENO_workPathOverwrite"}.All(name =>
            {
                // A folder that is already gone is created again first, so deleting it cannot fail
                // for being absent.
                String path = GetOrCreateWorkFolder(apiSessionId, name);
                SOLDERALog.SOLDERALogger.DEFAULT.Info(String.Format(Resource.TORLENOWorkFoldeBeingRemoved, path));
                System.IO.Directory.GetFiles(path).All(file =>
                {
                    System.IO.File.Delete(file);
                    return true;
                });
                // The delete is not recursive, so a subfolder left inside throws and stops the
                // cleanup.
                System.IO.Directory.Delete(path);
                return true;
            });
        }

        private String GetOrCreateWorkFolder(int apiSessionId, String name)
        {
            String path = workFolderRoot;
            // For example, session 7 with TORLENO_workPathExtract gives
            // <root>/7_TORLENO_workPathExtract.
            String subPath = System.IO.Path.Combine(path, String.Format("{0}_{1}", apiSessionId, name));
            // The same session id and name always map to the same folder, which is how Input,
            // Output and InvokeTask share files.
            if (!System.IO.Directory.Exists(subPath))
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Info(String.Format(Resource.WorkFolderBeingCreated, subPath));
                System.IO.Directory.CreateDirectory(subPath);
            }
            return subPath;
        }

        /// <summary>
        /// Raw config data can be seen anly, because they are not bind with any connection.
        /// </summary>
        public PuzzleTransformConfig ReadConfigWithConnection()
        {
            System.Xml.Serialization.XmlSerializer transformSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PuzzleTransformConfig));

            // The text comes from readXMLResource with a null key, so it is the puzzle config file
            // after macro replacement.
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(readXMLResource(null))))
            {
                PuzzleTransformConfig config = (PuzzleTransformConfig)transformSerializer.Deserialize(reader);
                config.Connection = config.Connection.Replace("/**<!*/", "<!").Replace("/**]>*/", "]>");
                return config;
            }
        }
    }
}
