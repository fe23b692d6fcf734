/*
 * Exposes the XSF-to-CSV transform behind ITransform. Callers fill an argument object; Transform
 * casts it and forwards every field to HPUDXSF2CSVTransform. The director map properties read
 * through to that inner transform, so entries added through them reach it.
 */
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.Base.Core;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.XSFTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.XSFxmlModification.XmlAdapter;
using SOLDERA.Common.API;
using System.Collections.Generic;


namespace SOLDERA.API.TORLENO
{
    /// <summary>
    /// Batch sizes and parallel options travel as text and are not parsed here.
    /// </summary>
    public class XSF2CSVPuzzleTransformArgs {
        public string InputFolder;
        public string OutputFolder;
        public string TransformConfig;
        public object TransformConfigObject;
        public string OutGoingRowCountInBatch;
        public string OutGoingRowTiggerByShapeSize;
        public string OutGoingFileCountInBatch;
        public string InputParallelOptions;
        public string OutputParallelOptions;
        public string[] InputFiles;
        public APIExtensionsDTO ApiExtensionsDTO;
        public int? InputFetchSize;
    }

    public class XSF2CSVPuzzleTransform : ITransform
	{
		/// <summary>
		/// One inner transform is created with each instance; it holds the maps and does all the
		/// work.
		/// </summary>
		private HPUDXSF2CSVTransform internalTransform = new HPUDXSF2CSVTransform();
		public IDictionary<string, ShapeDirector> ShapeDirectorMap { get { return internalTransform.ShapeDirectorMap; } }
		public IDictionary<string, RowDirector> RowDirectorMap { get { return internalTransform.RowDirectorMap; } }

		public void Transform(object args)
		{
			// Any other argument type makes the cast throw InvalidCastException.
			// TransformConfigObject must be a PuzzleTransformConfig or null.
			var concreteTransform = (XSF2CSVPuzzleTransformArgs)args;
			internalTransform.Transform(
				concreteTransform.InputFolder,
                concreteTransform.InputFiles,
				concreteTransform.OutputFolder,
				concreteTransform.TransformConfig,
				(PuzzleTransformConfig)concreteTransform.TransformConfigObject,
				concreteTransform.OutGoingRowCountInBatch,
				concreteTransform.OutGoingRowTiggerByShapeSize,
				concreteTransform.OutGoingFileCountInBatch,
				concreteTransform.InputParallelOptions,
				concreteTransform.OutputParallelOptions,
				concreteTransform.InputFetchSize,
				apiExtensionsDTO: concreteTransform.ApiExtensionsDTO);
				
		}

	}
}
