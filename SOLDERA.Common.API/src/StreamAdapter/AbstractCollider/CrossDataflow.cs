/*
 * Turns a stream of element, attribute and text atoms from each input source into shape values and
 * CSV output. CompileCSV wraps the caller's reader factory so that the source's disposables are
 * injected into the reader, limits how many input URIs are taken, and passes everything to
 * CrossFireTetris.Encounter2Lines with a CSV writer and row formatter. For each source,
 * FactorReader defers creating the reader, and FactorSourceAction binds the path separator so that
 * TetrisController can run later. TetrisController walks the reader forward, tracks the element
 * path and the parent chain, commits attribute and text values per shape to the cluster, and
 * closes shapes as elements end.
 */
using SOLDERA.Common.API.StreamAdapter.StatementUp;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.TetrisProviders;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider
{
    public static class CrossDataflow
    {
        public static void CompileCSV(Func<string[]> factorURIs, string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig,
           int outGoingRowCountInBatch, int outGoingRowTiggerByShapeSize, int outGoingFileCountInBatch, ParallelOptions inputParallelOptions,
           ParallelOptions outputParallelOptions, int? inputFetchSize,
           Func<string, Tuple<IAtomFlowReader, IDisposable[]>> factorFlowReader,
           Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandler)
        {
            // Builds a reader for one source. It returns Item1 of the factory's tuple, which is
            // the same object as driverReader, after it may have had disposal injected and
            // PickExtrusable called.
            Func<string, IAtomFlowReader> factorReader = (src) =>
            {
                var flowReader = factorFlowReader(src);
                IAtomFlowReader driverReader = flowReader.Item1;
                var disposables = flowReader.Item2;
                var elves = new DriverElves(driverReader);
                // Disposal is injected only when the reader accepts injection and either is not an
                // IDriver or has no Drivee yet.
                if (driverReader is IDriverInject && (!(driverReader is IDriver) || ((IDriver)driverReader).Drivee == null))
                {
                    var disposeSources = new DisposableAction(() =>
                    {
                        // A null disposables array is skipped, and so is each null entry. The lock
                        // on the array serializes concurrent runs of this action over the same
                        // array.
                        if (disposables != null)
                            lock (disposables)
                                foreach (var disposable in disposables)
                                    if (disposable != null)
                                        disposable.Dispose();
                    });
                    elves = new DriverElves(disposeSources);
                    ((IDriverInject)driverReader).Inject(elves);
                }
                if (driverReader is IExtrusable)
                    ((IExtrusable)driverReader).PickExtrusable();
                return flowReader.Item1;
            };
            using(new DisposableAction(() => { }))
            {
                // Calls factorURIs again on every invocation. With a positive inputFetchSize only
                // the first N URIs are kept; for example, 10 URIs with a fetch size of 3 gives the
                // first 3. A null, zero or negative size returns the whole array.
                Func<string[]> inputURIs = () =>
                {
                    var arr = factorURIs();
                    if (inputFetchSize.HasValue && 0 < inputFetchSize.Value)
                        lock (arr)
                            return arr.Take(inputFetchSize.Value).ToArray();
                    return arr;
                };
                Func<string, TextWriter> TextWriter = CsvTetris.FactorLocalWriter(outputFolder);
                // Each source URI gets a deferred factory, so no reader is opened until
                // Encounter2Lines calls it.
                Func<string, PuzzleBoxShapeSource, Func<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>> sourceReaders = (src, shapeSource) => FactorReader(src, shapeSource, factorReader);
                // The source action bound here uses puzzleConfig.PathSeparator, and rows are
                // formatted by CsvTetris.FormatCsvRow.
                CrossFireTetris.Encounter2Lines(inputURIs, TextWriter, sourceReaders, FactorSourceAction(puzzleConfig.PathSeparator), factorConfig, puzzleConfig, outGoingRowCountInBatch, outGoingRowTiggerByShapeSize, outGoingFileCountInBatch, inputParallelOptions, outputParallelOptions, CsvTetris.FormatCsvRow, getWriteHandler);
            }
        }
        /// <summary>
        /// Processes one source from start to end. Its results reach the caller only through
        /// sourceCluster's CommitShape and CloseShape, which receive the handler and batching
        /// settings.
        /// </summary>
        public static void TetrisController(this SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource> sourceReader, bool isTrimNameAtPostRead, bool isTrimValueAtPostRead, HashSet<string> shapesWithAttriInUse, 
            HashSet<string> shapeRefactorSamples, bool isCloseSingleElement, string pathSeparator, ConcurrentDictionary<string, string> treeMap, PuzzleBoxShapeSourceCluster sourceCluster, Action<string, PuzzleBoxRow[]> handler, int outGoingRowCountInBatch, 
            ParallelOptions outputParallelOptions)
        {
            var reader = sourceReader.Accessor;
            var source = sourceReader.Source;
            // A non-empty value is also stored as the environment variable "@@@" + shape in every
            // output box that has an option under that key, with each box's map locked during the
            // write. Empty values skip that step but still go to CommitShape.
            Action<string, string> commitValue = (shape, value) =>
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var boxEnviPath = "@@@" + shape;
                    foreach (var box in source.OutputBoxes)
                        if (box.shapeOptionsMap.ContainsKey(boxEnviPath))
                            lock (box.shapeEnviVariableMap)
                                box.shapeEnviVariableMap[boxEnviPath] = value;
                }
                sourceCluster.CommitShape(source, handler, outGoingRowCountInBatch, outputParallelOptions, shape, value);
            };
            Action<string> closeShape = shape =>
            {
                sourceCluster.CloseShape(source, handler, outGoingRowCountInBatch, outputParallelOptions, shape);
            };
            // shapes keeps the shape names of the last Element, and the ScopeText case reuses
            // them. persistName, parentName and parents carry AnalyzeChildMap's state across
            // iterations.
            string[] shapes = null;
            string persistName = null;
            string parentName = null;
            var parents = new Stack<string>();
            // The first step is the separator itself, so with "/" and open elements a and b the
            // joined path is "//a/b".
            var pathSteps = new List<string>(new[] { pathSeparator });
            while (reader.Forward())
            {
                string currentPathName = null;
                // The path is tracked only when refactor samples exist; otherwise currentPathName
                // stays null.
                if (shapeRefactorSamples.Count > 0)
                {
                    string pathBeforeStep = String.Join(pathSeparator, pathSteps);
                    AnalyzeCurrentPath(reader, isTrimNameAtPostRead, pathSteps);
                    // An end tag closes the shapes of the path it was opened with.
                    currentPathName = AtomHelper.ScopesValueMap[reader.AtomScope] == AtomScopeType.EndElement
                        ? pathBeforeStep
                        : String.Join(pathSeparator, pathSteps);
                }
                // This moves the reader over an element's attributes and calls EscapeScope, so the
                // scope checks below read the reader's state after that movement.
                AnalyzeChildMap(reader, isTrimNameAtPostRead, treeMap, ref persistName, ref parentName, parents);
                if (AtomHelper.ScopesValueMap[reader.AtomScope] == AtomScopeType.Element)
                    shapes = CrossFireTetris.GetShape(reader.ScopeName, isTrimNameAtPostRead, shapeRefactorSamples, currentPathName);
                switch (AtomHelper.ScopesValueMap[reader.AtomScope])
                {
                    case AtomScopeType.Element:
                        // Each element shape combines with each attribute's shapes through
                        // GetAttriName and commits the attribute value. An empty shape name
                        // throws.
                        foreach (var pname in shapes)
                        {
                            if (string.IsNullOrEmpty(pname))
                                throw new ArgumentException("persist name not exists");
                            var channelName = pname;
                            for (int i = 0, n = reader.AttributeCount; i < n; i++)
                            {
                                reader.MoveToAttribute(i);
                                foreach (var name in CrossFireTetris.GetShape(reader.ScopeName, isTrimNameAtPostRead, shapeRefactorSamples, currentPathName))
                                {
                                    var shape = PuzzleBoxShapeSource.GetAttriName(channelName, name);
                                    var value = CrossFireTetris.GetString(reader.ScopeValue, isTrimValueAtPostRead);
                                    commitValue(shape, value);
                                }
                            }
                        }
                        reader.EscapeScope();
                        // An empty element is closed here only when isCloseSingleElement is set
                        // and the shape is in shapesWithAttriInUse. Other elements close at their
                        // EndElement.
                        if (reader.IsEmptyScope)
                            foreach (var shape in CrossFireTetris.GetShape(reader.ScopeName, isTrimNameAtPostRead, shapeRefactorSamples, currentPathName))
                                if (isCloseSingleElement && shapesWithAttriInUse.Contains(shape))
                                    closeShape(shape);
                        break;
                    // A text value is committed under the enclosing element's own shape name, with
                    // no attribute suffix.
                    case AtomScopeType.ScopeText:
                        foreach (var pname in shapes)
                        {
                            if (string.IsNullOrEmpty(pname))
                                throw new ArgumentException("persist name not exists");
                            var channelName = pname;
                            var shape = channelName;
                            var value = CrossFireTetris.GetString(reader.ScopeValue, isTrimValueAtPostRead);
                            commitValue(shape, value);
                        }
                        break;
                    default:
                        break;
                }
                // For an end tag, currentPathName is the path from before the step was removed, so
                // the same shapes that opened are the ones closed.
                if (AtomHelper.ScopesValueMap[reader.AtomScope] == AtomScopeType.EndElement)
                    foreach (var name in CrossFireTetris.GetShape(reader.ScopeName, isTrimNameAtPostRead, shapeRefactorSamples, currentPathName))
                        closeShape(name);
            }
        }
        /// <summary>
        /// Maps each element name and attribute shape to the first parent seen for it, and keeps
        /// parentName in step through a stack. For example, &lt;a&gt;&lt;b x="1"/&gt;&lt;/a&gt;
        /// maps a to null, maps b and b's attribute shape for x to b's parent a or to b
        /// respectively, returns parentName to a after the empty b, and returns it to null at
        /// &lt;/a&gt;.
        /// </summary>
        public static void AnalyzeChildMap(IAtomFlowReader reader, bool isTrimNameAtPostRead, ConcurrentDictionary<string, string> map, ref string persistName, ref string parentName, Stack<string> parents)
        {
            if (AtomHelper.ScopesValueMap[reader.AtomScope] == AtomScopeType.Element)
            {
                persistName = CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead);
                var shape = persistName;
                // ContainsKey followed by TryAdd keeps the first parent recorded, so a later
                // different parent for the same name is ignored.
                if (!map.ContainsKey(shape))
                    map.TryAdd(shape, parentName);
                // The actual parent is kept until the element closes, so it is restored even when
                // the map holds another parent for this name.
                parents.Push(parentName);
                parentName = persistName;
                // The check runs after the push, so an empty name throws with the stack already
                // one entry deeper.
                if (string.IsNullOrEmpty(parentName))
                    throw new ArgumentException("parent name not exists");
                var channelName = parentName;
                for (int i = 0, n = reader.AttributeCount; i < n; i++)
                {
                    reader.MoveToAttribute(i);
                    var name = CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead);
                    shape = PuzzleBoxShapeSource.GetAttriName(channelName, name);
                    if (!map.ContainsKey(shape))
                        map.TryAdd(shape, parentName);
                }
                reader.EscapeScope();
            }
            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                case AtomScopeType.Element:
                    // An empty element is treated as already closed, and its parent is restored at
                    // once.
                    if (reader.IsEmptyScope)
                    {
                        parentName = parents.Pop();
                    }
                    break;
                case AtomScopeType.EndElement:
                    parentName = parents.Pop();
                    break;
            }
        }
        /// <summary>
        /// Builds a fresh map from a whole sample source. The reader is disposed when the walk
        /// ends, even on an exception.
        /// </summary>
        public static ConcurrentDictionary<string, string> AnalyzeChildMap(string xmlSampleFile,
            bool isTrimNameAtPostRead, Func<string, IAtomFlowReader> factorReader)
        {
            var sampleTreeMap = new ConcurrentDictionary<string, string>();
            using (var reader = factorReader(xmlSampleFile))
            {
                string persistName = null;
                string parentName = null;
                var parents = new Stack<string>();
                while (reader.Forward())
                    AnalyzeChildMap(reader, isTrimNameAtPostRead, sampleTreeMap, ref persistName, ref parentName, parents);
            }
            return sampleTreeMap;
        }
        /// <summary>
        /// Keeps pathSteps as the chain of open element names. Empty elements are not added,
        /// because only an EndElement removes a step.
        /// </summary>
        static void AnalyzeCurrentPath(IAtomFlowReader reader, bool isTrimNameAtPostRead, IList<string> pathSteps)
        {
            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                case AtomScopeType.Element:
                    if (!reader.IsEmptyScope)
                        pathSteps.Add(CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead));
                    break;
                case AtomScopeType.EndElement:
                    pathSteps.RemoveAt(pathSteps.Count - 1);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Each call of the returned function opens a new reader for the same URI and pairs it with
        /// the same shape source.
        /// </summary>
        public static Func<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>> FactorReader(string sourceUri, PuzzleBoxShapeSource shapeSource, Func<string, IAtomFlowReader> factorReader)
        {
            return () =>
            {
                var reader = factorReader(sourceUri);
                return new SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>(reader, shapeSource);
            };
        }
        /// <summary>
        /// Adapts TetrisController to the SourceAction delegate, supplying the separator that the
        /// delegate itself does not pass.
        /// </summary>
        public static CrossFireTetris.SourceAction<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>> FactorSourceAction(string pathSeparator)
        {
            return (reader, isTrimNameAtPostRead, isTrimValueAtPostRead, shapesWithAttriInUse, shapeRefactorSamples, isCloseSingleElement,
                    sampleTreeMap, sourceCluster, shapeHandeler, outGoingRowCountInBatch, outputParallelOptions) =>
            reader.TetrisController(isTrimNameAtPostRead, isTrimValueAtPostRead, shapesWithAttriInUse, shapeRefactorSamples, isCloseSingleElement,
                    pathSeparator, sampleTreeMap, sourceCluster, shapeHandeler, outGoingRowCountInBatch, outputParallelOptions);
        }
    }
}
