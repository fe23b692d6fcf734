/*
 * Implements the Update rule by passing each step to the shared provider. TestConnection runs the
 * in/out registration. Input extracts into the work folders. Output overwrites the source using
 * the source copy and overwrite paths.
 */
using torsatra.Common.DTO;
using torsatra.Common.Security;
using torsatra.Common.DTO.Jober.DataSource;

namespace SOLDERA.API.TORLENO
{
    public class TORLENOUpdateTask : IHPUDFileTransTask
    {
        TORLENOTransProvider provider;

        public TORLENOUpdateTask(TORLENOTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(object dto)
        {
            // The same in/out registration as Move is used here.
            return  provider.RegisterEndpointForPaths_TORLENOInOut((XSFFileSource)dto);
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.Update_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // Both work paths are passed on, as in Move.
            provider.Update_OverwriteSource(dto, workPathSourceCopy, workPathOverwrite);
        }
    }
}
