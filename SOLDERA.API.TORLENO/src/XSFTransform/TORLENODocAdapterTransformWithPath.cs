/*
 * Implements ITransform by delegating to one private TORLENOAdapterTransform. Each adapter map and
 * callback property reads or writes the matching property on that instance. Transform forwards its
 * arguments unchanged, except that the configuration is read from a file first.
 */
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.CrossFireTetris;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.Behavior;
using SOLDERA.API.TORLENO.ColliderTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.XSFxmlModification.XmlAdapter;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;

namespace SOLDERA.API.TORLENO.XSFTransform
{
    /// <summary>
    /// Thin wrapper that reads the transform configuration from a file path and forwards everything
    /// to TORLENOAdapterTransform.
    /// </summary>
    public class TORLENODocAdapterTransformWithPath : ITransform
    {

        /// <summary>
        /// Created with the wrapper and kept for its lifetime, so values set through the delegate
        /// properties land on the same instance that Transform later runs.
        /// </summary>
        private TORLENOAdapterTransform transformer = new TORLENOAdapterTransform();
        public IDictionary<string, NodeAdapter> AdapterPointerMap
        {
            get
            {
                return transformer.AdapterPointerMap;
            }
        }
        public IDictionary<string, IDictionary<Func<string, bool>, NodeAdapter>> AdapterByRoutesMap
        {
            get
            {
                return transformer.AdapterByRoutesMap;
            }
        }

        public IDictionary<string, IDictionary<XmlNodeType, NodeAdapter>> AdapterByTypesMap
        {
            get
            {
                return transformer.AdapterByTypesMap;
            }
        }

        public Func<string, string, string> GetHostIdValue
        {
            get
            {
                return transformer.GetHostIdValue;
            }

            set
            {
                transformer.GetHostIdValue = value;
            }
        }

        /// <summary>
        /// Named differently from its target: it reads and writes the inner transformer's
        /// GetAppDataTable.
        /// </summary>
        public Func<string, string, DataTable> GetDataTable
        {
            get
            {
                return transformer.GetAppDataTable;
            }

            set
            {
                transformer.GetAppDataTable = value;
            }
        }

        /// <summary>
        /// transformConfig is a file path, and its whole text is passed on as the configuration
        /// content. A null or unreadable path makes File.ReadAllText throw before the inner
        /// transform starts.
        /// </summary>
        public void Transform(string inputFolder = null, string[] inputFiles = null,
            string outputFolder = null, string transformConfig = null,
            PuzzleTransformConfig transformConfigObject = null, string outGoingRowCountInBatch = null, string outGoingRowTiggerByShapeSize = null,
            string outGoingFileCountInBatch = null, string inputParallelOptions = null, string outputParallelOptions = null,
            int? inputFetchSize = default(int?), CancellationTokenSource cts = null, APIExtensionsDTO apiExtensionsDTO = null )
        {
            transformer.Transform(inputFolder, inputFiles,
                outputFolder, System.IO.File.ReadAllText(transformConfig), transformConfigObject,
                outGoingRowCountInBatch, outGoingRowTiggerByShapeSize,
                outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions,
                inputFetchSize, cts, apiExtensionsDTO);
        }
    }
}
