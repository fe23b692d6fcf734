/*
 * Runs an API extraction task and packs the files it produces into one ZIP archive, sending
 * progress messages through ExtractorEventHandle as it goes. InvokeILMTTask hands the task to
 * ILMTTaskBussiness. InvokeStreamTask goes through TransformWithConfig, which builds a transform
 * config from the source's own FactorConfig delegate and passes a rewritten source to the shared
 * normTaskBussiness. Both methods then zip each file of the returned extract folder into zipOutput
 * and delete the folder. The event needs a subscriber before either method runs, and the caller's
 * DTO comes back from TransformWithConfig with a different Source.
 */
using soldera.Extractor.Util;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using SOLDERA.Common.API;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.NormTransform;
using SOLDERA.API.TORLENO;
using SOLDERA.API.ILMT;
using SOLDERALog;

namespace soldera.Extractor.RESTfulAPITask
{
    public class RESTfulAPIExtractor
    {
        /// <summary>
        /// Macro context built once per extractor and used only through ReplaceConfigMacro.
        /// </summary>
        private InstanceContext instanceContext;
        public RESTfulAPIExtractor()
        {
            // A lambda is passed instead of the delegate itself because the event is still null at
            // construction; the context reads the current subscribers whenever it calls the
            // lambda.
            this.instanceContext = new InstanceContext(() => this.ExtractorEventHandle);
        }
        public string ReplaceConfigMacro(string configText)
        {
            Action<string, Exception, int> log;
            // The log callback returned through the out parameter is dropped, so only the
            // rewritten text reaches the caller, which includes TransformWithConfig through its
            // macro hook.
            var output = this.instanceContext.ReplaceConfigMacro(configText, out log);
            return output;
        }
        /// <summary>
        /// Keeps the event's backing delegate field out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event ExtractorProgress ExtractorEventHandle;
        public void InvokeILMTTask(string xmlConfigPath, APITaskDTO apiTaskDTO, string token, string zipOutput, CancellationTokenSource cts)
        {
            try
            {
                DateTime startDate = DateTime.Now;
                // The id only labels progress messages and is passed to Input; the same zipOutput
                // string gives the same id within one process run.
                int sessionId = zipOutput.GetHashCode();
                // The cast throws InvalidCastException if Source is not APISourceILMT; the catch
                // below logs it and rethrows it.
                var ilmtRESTfulSource = (APISourceILMT)apiTaskDTO.Source;
                ILMTTaskBussiness iLMTTask = new ILMTTaskBussiness(new BussinessService());
                ((APISourceILMT)apiTaskDTO.Source).ConfigFileNameRestAuth_Path = xmlConfigPath;
                string extractFolder = iLMTTask.Input(sessionId, apiTaskDTO);
                // Every Invoke here needs at least one subscriber, because a null event throws; in
                // this method that exception is caught below, logged and rethrown.
                this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("RESTful task session end extract:{0}", sessionId), ExtractorState.ExportFinished));
                // A bare line break sent as its own event separates the message blocks in the
                // progress stream.
                this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs("\r\n", ExtractorState.ExportFinished));

                this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("extraction start compress:{0}", sessionId), ExtractorState.CompressStarted));
                this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs("\r\n", ExtractorState.CompressStarted));
                var zipStartTime = DateTime.Now;
                // The using block ends before any file is deleted, so ZipUtil is disposed while
                // its source files still exist.
                using (ZipUtil zipUtil = new ZipUtil(zipOutput))
                {
	                SOLDERALogger.DEFAULT.InfoFormat("Writing ZIP file: {0}", zipOutput);
                    // Only top-level files are archived; subfolders of extractFolder are not
                    // visited.
                    foreach (var file in Directory.GetFiles(extractFolder))
                    {
                        FileInfo fi = new FileInfo(file);
	                    // Size is shown in whole kilobytes by integer division: a 5000-byte file
	                    // is logged as 4 KB.
	                    SOLDERALogger.DEFAULT.InfoFormat("Compressing: {0} ({1:N0} KB)", file, fi.Length / 1024);
                        this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("extraction compressing: {0}", file), ExtractorState.Compressing));
                        this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs("\r\n", ExtractorState.Started));
                        zipUtil.ZipFiles(file);
                    }
                }
                var zipFinishTime = DateTime.Now;
				SOLDERALogger.DEFAULT.InfoFormat("Time to create ZIP archive: {0:N3} seconds", (zipFinishTime - zipStartTime).TotalSeconds);
	            foreach (var file in Directory.GetFiles(extractFolder))
	            {
                    // Files go first because Directory.Delete without the recursive flag throws on
                    // a folder that is not empty.
                    File.Delete(file);
                }
                Directory.Delete(extractFolder);
                var finishDate = DateTime.Now;
                SOLDERALogger.DEFAULT.InfoFormat("Overall Run Time (hh:mm:ss): {0}",
                    (finishDate - startDate).ToString("c"));
	            SOLDERALogger.DEFAULT.Info("-------------------------------");
            }
            catch (Exception ee)
            {
                // A bare throw keeps the original stack trace for the caller.
                SOLDERALogger.DEFAULT.Error(ee.Message, ee);
                throw;
            }
        }

        /// <summary>
        /// This method has no catch, so exceptions from the transform, zipping or deletion reach
        /// the caller without being logged here, and progress stops at the last event sent.
        /// </summary>
        public void InvokeStreamTask(string xsfPuzzleConfig, APITaskDTO apiTaskDTO, string zipOutput, CancellationTokenSource cts)
        {
            int sessionId = zipOutput.GetHashCode();
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs("new RESTful task session", ExtractorState.ExportStarted));
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("RESTful task session created:{0}", sessionId), ExtractorState.ExportStarted));

            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("RESTful task session start extract:{0}", sessionId), ExtractorState.ExportStarted));
            string extractFolder;
            // Only the folder from the out parameter is used; the config returned by
            // TransformWithConfig is ignored here.
            this.TransformWithConfig(sessionId, xsfPuzzleConfig, apiTaskDTO, cts, out extractFolder);
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("RESTful task session end extract:{0}", sessionId), ExtractorState.ExportFinished));

            //compress
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("extraction start compress:{0}", sessionId), ExtractorState.CompressStarted));
            using (ZipUtil zipUtil = new ZipUtil(zipOutput))
            {
                foreach (string file in Directory.GetFiles(extractFolder))
                {
                    this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("extraction compressing:{0}", file), ExtractorState.Compressing));
                    zipUtil.ZipFiles(file);
                }
            }
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("extraction end compress:{0}", sessionId), ExtractorState.CompressFinished));

            //delete dir
            DirectoryInfo dirnfo = new DirectoryInfo(extractFolder);
            // Siblings are searched in the parent folder.
            string upDirPath = dirnfo.Parent.FullName;
            string dirName = dirnfo.Name;
            // Removes this folder and every sibling folder whose name is the part of this folder's
            // name before the first '_' followed by '_'; folders that merely share leading
            // characters are kept.
            foreach (string dirPath in Directory.GetDirectories(upDirPath, dirName.Split('_')[0] + "*"))
            {
                string siblingName = Path.GetFileName(dirPath);
                // Worked example: for folder 42_a, the pattern 42* also returns 42_b and 420; 42_b
                // is removed and 420 is skipped.
                if (siblingName != dirName && !siblingName.StartsWith(dirName.Split('_')[0] + "_")) continue;
                foreach (string filePath in Directory.GetFiles(dirPath))
                {
                    File.Delete(filePath);
                }
                Directory.Delete(dirPath);
            }
            this.ExtractorEventHandle.Invoke(new ExtractorActionEventArgs(string.Format("RESTful task session end:{0}", sessionId), ExtractorState.CompressFinished));

        }

        /// <summary>
        /// Static, so one NormTaskBussiness instance serves every RESTfulAPIExtractor in the
        /// process.
        /// </summary>
        public static NormTaskBussiness normTaskBussiness = new NormTaskBussiness(new BussinessService());

        /// <summary>
        /// The source is read through dynamic, so its runtime type must expose a FactorConfig
        /// delegate with this exact signature, plus Uri, UserName and Password; otherwise the cast
        /// or member lookup throws at run time.
        /// </summary>
        public PuzzleTransformConfig TransformWithConfig(int sessionId, string xsfPuzzleConfig, APITaskDTO apiTaskDTO, CancellationTokenSource cts, out string extractPath)
        {
            //read xsfPuzzle with config
            PuzzleTransformConfig puzzleTransformConfig = ((Func<IBussinessService, string, APITaskDTO, Func<string, string>, PuzzleTransformConfig>)((dynamic)apiTaskDTO.Source).FactorConfig)(new BussinessService(), xsfPuzzleConfig, apiTaskDTO, this.ReplaceConfigMacro);

            // The initializer reads Uri, UserName and Password from the old source before the
            // assignment replaces it, so the original credentials are carried over.
            apiTaskDTO.Source = new APISourceStreamBase()
            {
                ApiInUri = ((dynamic)apiTaskDTO.Source).Uri,
                ApiInUserName = ((dynamic)apiTaskDTO.Source).UserName,
                ApiInPassword = ((dynamic)apiTaskDTO.Source).Password,
                PuzzleTransConfigObject = puzzleTransformConfig,
                Rules = RulesOptions.Normalize.ToString()
            };

            extractPath = normTaskBussiness.Input(sessionId, apiTaskDTO);
            return puzzleTransformConfig;
        }
    }
}
