/*
 * Pairs the update flow's extract and overwrite stages behind INormFileTransTask and adds a
 * connection test. TestConnection joins the endpoint check result with a message shown when the
 * connection check on the input config's folder returns false. Input and Output must receive the
 * same workPathSourceCopy, since Output looks up the session file list by that path.
 */
using System.Linq;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.StreamTransform;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.NormTransform.FileTransform;
using torsatra.Common.DTO.Jober.DataSource;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public class NormUpdateTask : NormInputTransTask, INormFileTransTask
    {
        private NormTransProvider provider;

        public NormUpdateTask(NormTransProvider provider) {
            this.provider = provider;
        }

        /// <summary>
        /// Endpoint failures throw; otherwise the result is empty or "config connection fail".
        /// </summary>
        public string TestConnection(IBussinessService bussinessService, object dto) {
            var args = (APISourceStreamBase)dto;
            var config = GetInputConfig(provider, bussinessService, args);
            return
                string.Join(";", new[] {
                    provider.RegisterEndpointForPaths_StreamFileInOut((APISourceStreamBase)dto),
                    ConnectionHelper.CheckConnection(config.InputFolder, conn => { }) ? "" : "config connection fail"
                }.Where(i => !string.IsNullOrEmpty(i)).ToArray());
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract) {
            provider.Update_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite) {
            provider.Update_OverwriteSource(dto, workPathSourceCopy, workPathOverwrite);
        }
    }

}
