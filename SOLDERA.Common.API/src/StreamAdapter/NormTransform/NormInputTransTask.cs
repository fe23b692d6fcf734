/*
 * Three file-transfer strategies (delete, move and none) share one interface. NormTaskActivator
 * picks one by the upper-cased Rules value. Each strategy holds the provider it is given and
 * passes its Input and Output calls to the matching provider methods. The shared base class builds
 * the input config. TestConnection uses that config and its InputFolder to check the connection.
 */
using torsatra.Common.DTO.Jober.DataSource;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using System.Linq;
using System;
namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public class NormInputTransTask
    {
        /// <summary>
        /// Uses the config object already attached to the source if there is one, and otherwise
        /// builds one from the provider's stored config. Either result is cast to
        /// PuzzleTransformConfig, so an attached object of another type throws
        /// InvalidCastException.
        /// </summary>
        protected PuzzleTransformConfig GetInputConfig(NormTransProvider provider,
            IBussinessService bussinessService, APISourceStreamBase source)
        {
            PuzzleTransformConfig inputConfig = (PuzzleTransformConfig)(source.PuzzleTransConfigObject != null ?
                              source.PuzzleTransConfigObject :
                              PuzzleTransformConfigHelper.GetPuzzleTransformConfig(provider.readPuzzleTransformConfig()));
            NormTaskBussiness.CombineConfigWithConnection(bussinessService, inputConfig, source);
            // The args come from the same source, and an empty string is passed as the third
            // argument. The call's return value is discarded, so only its side effects or
            // exceptions matter here.
            provider.LocalSourceInputAnyRedirect_Test(source, provider.FactorPuzzleTransformArgs(source), "");
            return inputConfig;
        }
    }
    public class NormDeleteTask : NormInputTransTask, INormFileTransTask
    {
        NormTransProvider provider;
        public NormDeleteTask(NormTransProvider provider)
        {
            this.provider = provider;
        }
        public string TestConnection(IBussinessService bussinessService, object dto)
        {
           // dto must be an APISourceStreamBase, or the cast throws before any config or
           // connection work starts.
           var source =(APISourceStreamBase)dto;

            var inputConfig = GetInputConfig(provider, bussinessService, source);
            string sp = ";";


            // Empty entries are dropped before joining. If both checks return "", the method
            // returns "". If registration returns "x" and the folder check fails, the result is
            // "x;config connection fail".
            var result = new[] {
                 provider.RegisterEndpointForPaths(new[]{
                 new Tuple<string,string,string>(source.InFolder,source.InUser,source.InPassword)}),
                ConnectionHelper.CheckConnection(inputConfig.InputFolder, conn => { })?"":"config connection fail"}
                .Where(i => !string.IsNullOrEmpty(i)).ToArray();

            return string.Join(sp, result);
        }
        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.Delete_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // workPathOverwrite is not used here; only the source-copy path reaches the provider.
            provider.Delete_DeleteSource(dto, workPathSourceCopy);
        }
    }
    public class NormMoveTask : NormInputTransTask, INormFileTransTask
    {
        NormTransProvider provider;
        public NormMoveTask(NormTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(IBussinessService bussinessService, object dto)
        {
            var source = (APISourceStreamBase)dto;
            var inputConfig = GetInputConfig(provider, bussinessService, source);
            string sp = ";";


            var result = new[] {
                 provider.RegisterEndpointForPaths_StreamFileInOut((APISourceStreamBase)dto),
                ConnectionHelper.CheckConnection(inputConfig.InputFolder, conn => { })?"":"config connection fail"}
                .Where(i => !string.IsNullOrEmpty(i)).ToArray();

            return string.Join(sp, result);
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
            provider.Move_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // Only this Output passes the overwrite path through to the provider.
            provider.Move_MoveSource(dto,workPathSourceCopy, workPathOverwrite);
        }
    }
    public class NormNoneTask : NormInputTransTask, INormFileTransTask
    {
        NormTransProvider provider;
        public NormNoneTask(NormTransProvider provider)
        {
            this.provider = provider;
        }

        public string TestConnection(IBussinessService bussinessService, object dto)
        {
            var source = (APISourceStreamBase)dto;
            var inputConfig = GetInputConfig(provider, bussinessService, source);
            string sp = ";";


            var result = new[] {
                   provider.RegisterEndpointForPaths(new[]{
                 new Tuple<string,string,string>(source.InFolder,source.InUser,source.InPassword)}),
                ConnectionHelper.CheckConnection(inputConfig.InputFolder, conn => { })?"":"config connection fail"}
                .Where(i => !string.IsNullOrEmpty(i)).ToArray();

            return string.Join(sp, result);
        }

        public void Input(object dto, string workPathSourceCopy, string workPathExtract)
        {
           
            provider.None_ExtractToFolder(dto, workPathSourceCopy, workPathExtract);
        }

        public void Output(object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            // Both work paths are ignored, and only the dto reaches the provider.
            provider.None_None(dto);
        }
    }
}
