/*
 * Implements the Move rule by passing each step to the shared provider. TestConnection runs the
 * in/out registration on the whole source config. Input extracts into the work folders. Output
 * moves the source using both the source copy and overwrite paths.
 */
using torsatra.Common.DTO;
using torsatra.Common.Security;
using torsatra.Common.Core;
using torsatra.Common.IO;
using torsatra.Common.MapdataService;

using SOLDERALogger; 

using torsatra.Common.DTO.Jober.DataSource;
using System.Reflection.Emit;
using torsatra.Common.DTO.Jober;
using SOLDERA.API.TORLENO.ColliderTransform;

namespace SOLDERA.API.TORLENO
{
    public class TORLENOMoveTask : IHPUDFileTransTask
    {
        TORLENOTransProvider provider;

        public TORLENOMoveTask(TORLENOTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(object dto)
        {
            // The cast throws InvalidCastException unless dto is an XSFFileSource.
            return provider.RegisterEndpointForPaths_TORLENOInOut((XSFFileSource)dto);
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.Move_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // Unlike Delete, Output passes on the overwrite path as well.
            provider.Move_MoveSource(dto, workPathSourceCopy, workPathOverwrite);
        }
    }
}
