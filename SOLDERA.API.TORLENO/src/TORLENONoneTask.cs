/*
 * Implements the None rule. TestConnection checks two things and returns both results joined as
 * one string. Input extracts as the other rules do. Output calls the provider with only the dto
 * and leaves the work paths unused.
 */
using SOLDERA.API.TORLENO.ColliderTransform;
using torsatra.Common.DTO.Jober.DataSource;
using System;
using System.Linq;

namespace SOLDERA.API.TORLENO
{
    public class TORLENONoneTask : IHPUDFileTransTask
    {
        private TORLENOTransProvider provider;
        public TORLENONoneTask(TORLENOTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(object dto)
        {
            var configData = (XSFFileSource)dto;
            // If PuzzleTransConfigObject is null, the config comes from the provider instead. A
            // non-null object of another type throws here.
            var configObj = (PuzzleTransformConfig)configData.PuzzleTransConfigObject ?? provider.readPuzzleTransformConfig();
            // This runs before the check below, so any changes it makes to configObj affect which
            // InputFolder is tested.
            TORLENOTaskBussiness.CombineConfigWithConnection(configObj, configData);

            // Empty or null results are dropped before joining. If both checks succeed, the result
            // is an empty string. A failed config check plus a registration message "X" gives
            // "config connection fail;X".
            return String.Join(";", new[]
            {
                !ConnectionHelper.CheckConnection(configObj.InputFolder, conn => { }) ? "config connection fail" : "",
                provider.RegisterEndpointForPaths(Tuple.Create(configData.InFolder, configData.InUser, configData.InPassword))
            }.Where(i => !String.IsNullOrEmpty(i)).ToArray());
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.None_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // None_None receives only the dto.
            provider.None_None(dto);
        }
    }
}
