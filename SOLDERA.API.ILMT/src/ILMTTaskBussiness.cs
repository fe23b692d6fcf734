using System;
using System.IO;
using torsatra.Common.DTO.Jober.DataSource;
using SOLDERA.Common.API;
using SOLDERALog;

namespace SOLDERA.API.ILMT
{
    /// <summary>
    /// ILMT (BigFix Inventory) REST task: signs in with the source's credentials and extracts every
    /// table of the REST configuration file (APISourceILMT.ConfigFileNameRestAuth_Path) to CSV.
    /// </summary>
    public class ILMTTaskBussiness
    {
        IBussinessService bussinessService;

        public ILMTTaskBussiness(IBussinessService bussinessService)
        {
            this.bussinessService = bussinessService;
        }

        /// <summary>
        /// Returns the access token (the configured key for simple authentication); null means
        /// the connection failed.
        /// </summary>
        public string TestConnection(APITaskDTO apiTaskDTO)
        {
            var source = (APISourceILMT)apiTaskDTO.Source;
            return HelperClient.TestILMTConnection(source.ConfigFileNameRestAuth_Path, apiTaskDTO);
        }

        /// <summary>
        /// Writes one CSV per configured table, and the pass-through CSVs, into a fresh work folder
        /// of the session and returns that folder.
        /// </summary>
        public string Input(int apiSessionId, APITaskDTO apiTaskDTO)
        {
            var source = (APISourceILMT)apiTaskDTO.Source;
            var token = TestConnection(apiTaskDTO);
            if (string.IsNullOrEmpty(token))
                throw new Exception("ILMT API Server Connection failed: " + source.Url);

            var helperClient = new HelperClient();
            var conf = helperClient.XMLConfigParser(source.ConfigFileNameRestAuth_Path);

            var workPathExtract = Path.Combine(bussinessService.GetDefaultWorkFolder(), $"{apiSessionId}_{GetType().Name}_workPathExtract");
            if (Directory.Exists(workPathExtract))
                Directory.Delete(workPathExtract, true);
            Directory.CreateDirectory(workPathExtract);
            SOLDERALogger.DEFAULT.InfoFormat("ILMT extraction into {0}", workPathExtract);

            if (!helperClient.ReadAndExecute(workPathExtract, conf.apiDict, conf.auth, conf.settings, conf.TableSettings, source.Url, token))
                throw new Exception("ILMT extraction failed, see the log for details.");

            return workPathExtract;
        }
    }
}
