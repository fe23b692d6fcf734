/*
 * Turns source documents into CSV rows. CompileCSV wraps the caller's reader factory: each opened
 * reader gets a disposal action injected and is registered as extrusable. It can cap each URI
 * batch at a fetch size, then hands everything to CrossFireTetris.Encounter2Lines with a local CSV
 * writer and row formatter. For each source, FactorSourceAction runs TetrisController, which walks
 * the atom flow node by node. It resolves shape names for elements, attributes and text, commits
 * values to the source cluster and closes shapes at element ends, while AnalyzeChildMap and
 * AnalyzeCurrentPath keep the parent map and the current path in step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using SOLDERA.API.TORLENO.StatementUp;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom;
using SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders;
using SOLDERA.API.TORLENO.AbstractCollider.TetrisProviders;
using SOLDERA.API.TORLENO.ColliderTransform;

namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public static class CrossDataflow
    {
        
        /// <summary>
        /// Visit the data entity(like xml, json, database) and arrange it to csv include:
        /// Encounter2Lines
        /// * analyze the atom flow to find entity declaration(defined by TablesConfig)
        /// * compose atome flow into two mandatory events:
        ///   1 readhandeler:   entity declaration locating in node or node attribute end with mark
        ///   2 writehandeler:  write values in table fields which fields values mucth entity definition(TablesConfig) provide  
        /// * write data to csv file line
        /// * analyze the relationship among entities to defined
        /// </summary>
        /// <param name="factorURIs">lines with each line as uri to locating a factor</param>
        /// <param name="outputFolder">locating factor</param>
        /// <param name="factorConfig">factor is made up of entity</param>
        /// <param name="outGoingRowCountInBatch">the reader trigger batch writer performing when outgoing row count arrive this value</param>
        /// <param name="outputParallelOptions">parallel fullfill factor source list,locating next step workflow which analyzing factor file</param>
        /// <param name="inputFetchSize">read this count of path as a batch,if null mean one by one</param>
        /// <param name="factorFlowReader">analyze how to process a uri which is locating a factor</param>
        /// <param name="getWriteHandeler">locating how to write collider data</param>
        public static void CompileCSV(Func<string[]> factorURIs
            , string outputFolder
            , Func<TableClusterConfig> factorConfig
            , PuzzleConfig puzzleConfig
            , int outGoingRowCountInBatch
            , int outGoingRowTiggerByShapeSize
            , int outGoingFileCountInBatch
            , ParallelOptions inputParallelOptions
            , ParallelOptions outputParallelOptions
            , int? inputFetchSize
            , Func<string, Tuple<IAtomFlowReader, IDisposable[]>> factorFlowReader
            , Func<CrossFireTetris.FactorWriteHandeler, CrossFireTetris.FactorWriteHandeler> getWriteHandeler)
        {
            // Opens a source through the caller's factory and prepares the reader before it is
            // used; the returned reader is the same object the factory gave.
            Func<string, IAtomFlowReader> factorReader = (src) =>
            {
                var flowReader = factorFlowReader(src);
                var reader = flowReader.Item1;

                var ele = new DriverElves(reader);
                if (reader is IDriverInject)
                {
                    // A reader that already reports a drivee keeps it. One that accepts injection
                    // but does not implement IDriver always gets the disposal wrapper.
                    if (!(reader is IDriver) || ((IDriver)reader).Drivee == null)
                    {
                        var undo = new DisposableAction(() =>
                        {
                            // A null array and null entries are skipped. Locking the array keeps
                            // two runs from disposing its members at the same time.
                            if (flowReader.Item2 != null)
                                lock (flowReader.Item2)
                                    foreach(var dis in flowReader.Item2)
                                        if (dis != null)
                                            dis.Dispose();
                        });

                        DriverElves action = new DriverElves(undo);

                        ((IDriverInject)reader).Inject(action);
                    }
                }

                // Readers that can report end of input are handed to
                // ObjectAccessor.PickExtrusable.
                if (reader is IExtrusable)
                    ObjectAccessor.PickExtrusable((IExtrusable)reader);

                return flowReader.Item1;
            };

            using (new DisposableAction(() => { }))
            {
                var combineFactorURIs = factorURIs;

                // A positive fetch size replaces the URI source with one that takes at most that
                // many entries per call. For example, size 50 over a 120-entry array yields its
                // first 50. Null, zero or a negative size leaves the source unchanged.
                if(inputFetchSize != null && (inputFetchSize.Value> 0)){
                    Func<string[]>  fetchSizeChangeFactorURIs = () => {
                        var source = factorURIs();

                        lock(source)
                            return source.Take(inputFetchSize.Value).ToArray();
                        };

                    combineFactorURIs = fetchSizeChangeFactorURIs;
                }

                // Rows go to the local writer for outputFolder; getWriteHandeler is passed on
                // separately so Encounter2Lines can wrap the writer.
                var writeHandeler = CsvTetris.FactorLocalWriter(outputFolder);

                // The returned function is not the reader itself: the source is opened only when
                // that function is called.
                Func<string, PuzzleBoxShapeSource, Func<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>> factorSourceFunc = (src, shapeSource) => {
                    return FactorReader(src, shapeSource, factorReader);
                };

                CrossFireTetris.Encounter2Lines(
                    combineFactorURIs
                    , writeHandeler
                    , factorSourceFunc
                    , FactorSourceAction(puzzleConfig.PathSeparator)
                    , factorConfig
                    , puzzleConfig
                    , outGoingRowCountInBatch
                    , outGoingRowTiggerByShapeSize
                    , outGoingFileCountInBatch
                    , inputParallelOptions
                    , outputParallelOptions
                    , CsvTetris.FormatCsvRow
                    , getWriteHandeler);
            }
        }





        /// <summary>
        /// controll the data array between the tetris source process flow and target process flow 维持 arrange 状态的器具
        /// </summary>
        public static void TetrisController(this SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource> sourceReader
            , bool isTrimNameAtPostRead
            , bool isTrimValueAtPostRead
            , HashSet<string> shapesWithAttriInUse
            , HashSet<string> shapeRefactorSamples
            , bool isCloseSingleElement
            , string pathSeparator
            , ConcurrentDictionary<string, string> treeMap
            , PuzzleBoxShapeSourceCluster sourceCluster
            , Action<string, PuzzleBoxRow[]> handeler
            , int outGoingRowCountInBatch
            , ParallelOptions outputParallelOptions)
        {
            // Accessor is the atom flow to walk. Source holds the output boxes whose environment
            // values attribute commits update.
            var reader = sourceReader.Accessor;
            PuzzleBoxShapeSource source = sourceReader.Source;

            

            #region local funcs
            // A non-empty value is also stored under "@@@" plus the shape name, e.g. shape S
            // becomes key @@@S, in every output box that lists that key in its shape options. The
            // box's map is locked while writing. The value is then committed to the cluster even
            // when it is null or empty.
            Action<string, string> triggerAttribute = (shape, value) =>
            {
                if (!String.IsNullOrEmpty(value))
                {
                    var metaShapeKeys = "@@@" + shape;
                    foreach (PuzzleBox box in source.OutputBoxes)
                    {
                        if (box.shapeOptionsMap.ContainsKey(metaShapeKeys))
                        {
                            lock (box.shapeEnviVariableMap)
                                box.shapeEnviVariableMap[metaShapeKeys] = value;
                        }
                    }
                }


                // update value for shape-specified puzzlebox
                sourceCluster.CommitShape(source, handeler, outGoingRowCountInBatch,outputParallelOptions, shape, value);
            };

            // Delegates the shape's closing to the cluster, with the same handler and batch
            // settings used for commits.
            Action<string> shapeEnd = (shape) =>
            {
                // try raise row and clear out current exists puzzlebox
                sourceCluster.CloseShape(source, handeler, outGoingRowCountInBatch
                    , outputParallelOptions
                    , shape);
            };
            #endregion local funcs


            // Set at each element start and reused by the text nodes that follow it.
            String[] shapePuzzlesAtCurrentScope = null;
            // These persist across loop steps because AnalyzeChildMap reads and updates them by
            // ref on every node.
            string previousScopeName = null, parentScopeName = null;
            var parents = new Stack<string>();
            // The separator itself is the root step. With "/" and steps root, order, item, the
            // joined path is "//order/item".
            List<string> pathSteps = new List<string>() { pathSeparator };

            while (reader.Forward())
            {
                string definedPathStepName = null;

                // Paths are tracked only when refactor samples exist; otherwise
                // definedPathStepName stays null for GetShape.
                if (0 < shapeRefactorSamples.Count)
                {
                    // Captured before the step is applied. On an end element AnalyzeCurrentPath
                    // pops the closing name, and shapes must still be resolved against the path
                    // that includes it.
                    string pathBeforeStep = String.Join(pathSeparator, pathSteps);

                    AnalyzeCurrentPath(reader, isTrimNameAtPostRead, pathSteps);

                    definedPathStepName = AtomHelper.ScopesValueMap[reader.AtomScope] == AtomScopes.EndElement
                        ? pathBeforeStep
                        : String.Join(pathSeparator, pathSteps);
                }

                // build xml node childmap
                AnalyzeChildMap(reader, isTrimNameAtPostRead, treeMap,
                    ref previousScopeName, ref parentScopeName, parents);

                // AnalyzeChildMap has already returned the reader from attributes to the element,
                // so ScopeName here is the element's own name.
                switch (AtomHelper.ScopesValueMap[reader.AtomScope])
                {
                    case AtomScopes.Element:
                        {
                            // puzzle shapename  at ElementStart scope
                            shapePuzzlesAtCurrentScope = CrossFireTetris.GetShape(
                                reader.ScopeName
                                , isTrimNameAtPostRead
                                , shapeRefactorSamples
                                , definedPathStepName);
                            break;
                        }
                }

                switch (AtomHelper.ScopesValueMap[reader.AtomScope])
                {
                    case AtomScopes.Element:
                        {
                            // Every element shape is paired with every shape of every attribute.
                            // For example, two element shapes and one attribute resolving to one
                            // shape give two commits.
                            foreach (string persistName in shapePuzzlesAtCurrentScope)
                            {
                                if (String.IsNullOrEmpty(persistName))
                                    throw new ArgumentException("persist name not exists");

                                string elementName = persistName;

                                // The count is read once, before MoveToAttribute shifts the reader
                                // onto attributes.
                                int attrCount = reader.AttributeCount;
                                for (int attrIndex = 0; attrIndex < attrCount; attrIndex++)
                                {
                                    reader.MoveToAttribute(attrIndex);

                                    foreach (var predicateShape in CrossFireTetris.GetShape(
                                        reader.ScopeName
                                        , isTrimNameAtPostRead
                                        , shapeRefactorSamples
                                        , definedPathStepName))
                                    {
                                        var attriName = PuzzleBoxShapeSource.GetAttriName(elementName, predicateShape);
                                        // The attribute value is taken while the reader still sits
                                        // on that attribute.
                                        var value = CrossFireTetris.GetString(reader.ScopeValue, isTrimValueAtPostRead);

                                        triggerAttribute(attriName, value);
                                    } 
                                }
                            }

                            // Returns from the last attribute to the element so that IsEmptyScope
                            // and ScopeName below refer to the element.
                            reader.EscapeScope();

                            //  close current puzzle split for empty element
                            if (reader.IsEmptyScope)
                            {
                                // A self-closing element has no EndElement node, so its shapes are
                                // closed here. This happens only when isCloseSingleElement is set
                                // and the shape is in shapesWithAttriInUse.
                                foreach (string persistName in CrossFireTetris.GetShape(
                                    reader.ScopeName
                                    , isTrimNameAtPostRead
                                    , shapeRefactorSamples
                                    , definedPathStepName))
                                    if (isCloseSingleElement)
                                        if (shapesWithAttriInUse.Contains(persistName))
                                            shapeEnd(persistName);
                            }

                            break;
                        }
                    case AtomScopes.ScopeText:
                        {
                            // Text is committed under each shape resolved at the most recent
                            // element start, not under a name of its own.
                            foreach (string persistName in shapePuzzlesAtCurrentScope)
                            {
                                if (String.IsNullOrEmpty(persistName))
                                    throw new ArgumentException("persist name not exists");

                                string attriName = persistName;
                                string value = CrossFireTetris.GetString(reader.ScopeValue, isTrimValueAtPostRead);

                                triggerAttribute(attriName, value);
                            }
                            break;
                        }
                }


                switch (AtomHelper.ScopesValueMap[reader.AtomScope])
                {
                    case AtomScopes.EndElement:
                        { 
                            // Every shape resolved for the closing name is closed. The path used
                            // is the one from before the pop, which still ends with this element.
                            foreach (string persistName in CrossFireTetris.GetShape(
                                reader.ScopeName
                                , isTrimNameAtPostRead
                                , shapeRefactorSamples
                                , definedPathStepName))
                                shapeEnd(persistName);

                            break;
                        }
                }
            }
        }


        /// <summary>
        /// build xml node childmap
        /// 关系链式：
        ///   child - child - child ~ element - element - element
        /// 作用：
        ///   emporary workaround to puzzle a element should be 
        ///   close to a new instance or raise value for a while
        /// </summary>
        public static void AnalyzeChildMap(IAtomFlowReader reader
            , bool isTrimNameAtPostRead
            , ConcurrentDictionary<string, string> map
            , ref string persistName
            , ref string parentName
            , Stack<string> parents )
        {
            // Two switches run in sequence. The first records names and pushes the parent. The
            // second restores the parent once the element proves empty or closes.
            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                // open Element scope, only self and it
                case AtomScopes.Element:
                    {
                        // only keep last group scope parentname
                        persistName =  CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead);
                        // The first parent seen for a name wins: a later occurrence under another
                        // parent leaves the map unchanged.
                        var childName = persistName;
                        if(!map.ContainsKey(childName)){
                            map.TryAdd(childName, parentName);
                        }

                        // The current element becomes the parent for its attributes and for any
                        // child that follows; the actual parent is kept until it closes.
                        parents.Push(parentName);
                        parentName = persistName;
                        if (String.IsNullOrEmpty(parentName))
                            throw new ArgumentException("parent name not exists");

                        var elementName = parentName;
                        // Each attribute is keyed by GetAttriName of the element and the attribute
                        // name, and mapped to the element.
                        int attrCount = reader.AttributeCount;
                        for (int attrIndex = 0; attrIndex < attrCount; attrIndex++)
                        {
                            reader.MoveToAttribute(attrIndex);

                            var attriName = PuzzleBoxShapeSource.GetAttriName(elementName
                                , CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead));
                            if(!map.ContainsKey( attriName)){
                                map.TryAdd(attriName, parentName);
                            }
                        }

                        // Leaves the reader on the element, so the second switch and the caller
                        // read the element's state rather than the last attribute's.
                        reader.EscapeScope();
                        break;
                    }
            }

            // Trace for <a><b/></a> starting from null: a maps to null, null is pushed and the
            // parent becomes a. Then b maps to a, a is pushed, and because b is empty a is popped
            // back. At the end of a, null is popped.
            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                // scope is empty, have to notify parent end
                case AtomScopes.Element:
                    {
                        // A self-closing element has no children, so the parent is restored at
                        // once.
                        if (reader.IsEmptyScope)
                        {
                            parentName = parents.Pop();
                        }
                        break;
                    }

                // An EndElement without a matching start leaves the stack empty, and Pop throws
                // InvalidOperationException.
                case AtomScopes.EndElement:
                    {
                        // The actual enclosing element is restored, even when the map holds
                        // another parent for this name.
                        parentName = parents.Pop();

                        break;
                    }

            }
        }


        /// <summary>
        /// Reads a whole sample source once and returns its name-to-parent map. The reader is
        /// disposed by the using block even if reading throws.
        /// </summary>
        public static ConcurrentDictionary<string, string> AnalyzeChildMap(string xmlSampleFile
            , bool isTrimNameAtPostRead, Func<string, IAtomFlowReader> factorReader)
        {
            var map = new ConcurrentDictionary<string, string>();
            using (var sampleReader = factorReader(xmlSampleFile))
            {
                string name = null;
                string parent = null;
                var parents = new Stack<string>();
                while (sampleReader.Forward())
                    AnalyzeChildMap(sampleReader, isTrimNameAtPostRead, map, ref name, ref parent, parents);
            }

            return map;
        }


        /// <summary>
        /// (parent(element), child(element), attribute)
        /// move down or up the refactoring cursor
        /// </summary>
        public static void AnalyzeCurrentPath(IAtomFlowReader reader
            , bool isTrimNameAtPostRead, IList<string> pathSteps)
        {
            // A non-empty element start pushes its name and an end element pops the last step. A
            // self-closing element pushes nothing because no end element follows it. For example,
            // <a><b/></a> gives steps root, a, then back to root.
            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                case AtomScopes.Element:
                    {
                        if (!reader.IsEmptyScope)
                            pathSteps.Add(CrossFireTetris.GetString(reader.ScopeName, isTrimNameAtPostRead));
                        break;
                    }
            }

            switch (AtomHelper.ScopesValueMap[reader.AtomScope])
            {
                case AtomScopes.EndElement:
                    {
                        pathSteps.RemoveAt(pathSteps.Count - 1);
                        break;
                    }
            }
        }



        /// <summary>
        /// Each call of the returned function opens a new reader for the same URI, paired with the
        /// same shape source.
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
        /// Binds the path separator, which SourceAction's parameters do not carry, and passes every
        /// other argument on to TetrisController unchanged.
        /// </summary>
        public static CrossFireTetris.SourceAction<SourceAccessor<IAtomFlowReader, PuzzleBoxShapeSource>>
            FactorSourceAction(string pathSeparator)
        {
            return (reader
                , isTrimNameAtPostRead
                , isTrimValueAtPostRead
                , shapesWithAttriInUse
                , shapeRefactorSamples
                , isCloseSingleElement
                , sampleTreeMap
                , sourceCluster
                , shapeHandeler
                , outGoingRowCountInBatch
                , outputParallelOptions) =>
                {
                    TetrisController(reader
                        , isTrimNameAtPostRead
                        , isTrimValueAtPostRead
                        , shapesWithAttriInUse
                        , shapeRefactorSamples
                        , isCloseSingleElement
                        , pathSeparator
                        , sampleTreeMap
                        , sourceCluster
                        , shapeHandeler
                        , outGoingRowCountInBatch
                        , outputParallelOptions);
                };
        }
    }
}
