using SOLDERA.Common.API.StreamAdapter.StreamTransform;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public partial class NormTransProvider
    {
        /// <summary>
        /// Rewrites the input files into the output folder through the adapter transform config;
        /// providers with their own adapters override it.
        /// </summary>
        protected virtual void OverwriteFile2File(AdapterTransformArgs args)
        {
            new XmlAdapterTransform().Transform(args.InputFolder, args.InputFiles, args.OutputFolder, args.TransformConfig, null, null, null, null,
                args.InputParallelOptions, null, args.InputFetchSize, null, args.ApiExtensionsDTO);
        }
    }
}
