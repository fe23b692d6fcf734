/*
 * Exposes the XML adapter transform behind ITransform. It forwards input folder, files, output
 * folder, config, input parallel options and fetch size to TORLENOAdapterTransform. Adapter maps
 * and data-lookup hooks read through to that inner transform, and the hook setters replace its
 * delegates.
 */
using SOLDERA.API.TORLENO.Base.Core;
using SOLDERA.API.TORLENO.XSFTransform;
using SOLDERA.API.TORLENO.XSFxmlModification.XmlAdapter;
using SOLDERA.Common.API;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;


namespace SOLDERA.API.TORLENO
{
	public class XSF2XSFAdapterTransformArgs
	{
		public string InputFolder;
		public string OutputFolder;
		public string TransformConfig;
		public string InputParallelOptions;
		public string[] InputFiles;
		public int? InputFetchSize;
	}

	/// <summary>
	/// This Adpater adpat one Xml Element to a new one, and the result XmlElement is child of the first's child.
	/// </summary>
	public class XSF2XSFAdapterTransform : ITransform
	{
		/// <summary>
		/// The inner transform holds every adapter map and hook, so settings made through these
		/// properties apply to this instance's runs.
		/// </summary>
		private TORLENOAdapterTransform internalTransform = new TORLENOAdapterTransform();

		public IDictionary<string, NodeAdapter> AdapterPointerMap { get { return internalTransform.AdapterPointerMap; } }
		public IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> AdapterByRoutesMap { get { return internalTransform.AdapterByRoutesMap; } }
		public IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> AdapterByTypesMap { get { return internalTransform.AdapterByTypesMap; } }

		public Func<string, string, string> GetHostIdValue { get { return internalTransform.GetHostIdValue; } set { internalTransform.GetHostIdValue = value; } }
		public Func<string, string, DataTable> GetAppDataTable { get { return internalTransform.GetAppDataTable; } set { internalTransform.GetAppDataTable = value; } }
		public Func<string, DataTable> GetReleaseIdValue { get { return internalTransform.GetReleaseIdValue; } set { internalTransform.GetReleaseIdValue = value; } }

		public void Transform(object args)
		{
			var reshapeUnit = (XSF2XSFAdapterTransformArgs)args;
			// Only fields present in the argument type are forwarded; every other positional slot
			// gets null. A wrong argument type makes the cast throw InvalidCastException.
			internalTransform.Transform(
				reshapeUnit.InputFolder,
				reshapeUnit.InputFiles,
				reshapeUnit.OutputFolder,
				reshapeUnit.TransformConfig,
				null,
				null,
				null,
				null,
				reshapeUnit.InputParallelOptions,
				null,
				reshapeUnit.InputFetchSize);
		}

	}
}
