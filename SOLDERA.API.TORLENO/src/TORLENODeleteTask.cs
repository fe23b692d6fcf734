/*
 * Implements the Delete rule by passing each step to the shared provider. TestConnection registers
 * the input folder and its user and password. Input extracts into the work folders. Output deletes
 * the source and never uses the overwrite path.
 */
using torsatra.Common.DTO.Jober.DataSource;
using System;

namespace SOLDERA.API.TORLENO
{
    public class TORLENODeleteTask : IHPUDFileTransTask
    {
        TORLENOTransProvider provider;

        public TORLENODeleteTask(TORLENOTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(object dto)
        {
            var configData = (XSFFileSource)dto;
            // The folder, user and password are packed into one tuple, as the single-endpoint
            // registration takes them.
            return provider.RegisterEndpointForPaths(Tuple.Create(configData.InFolder, configData.InUser, configData.InPassword));
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.Delete_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // Only the source copy path is passed on.
            provider.Delete_DeleteSource(dto, workPathSourceCopy);
        }
    }
}
