/*
 * Copies XML files, plain or gzip-compressed, from an input folder to an output folder node by
 * node, letting NodeAdapter callbacks decide what each node the read loop reaches becomes in the
 * output. Xml2Xml and GZIP2GZIP build reader and writer factories that register every opened
 * stream for disposal, then pass them to File2File, which derives each output path and nesting
 * name and calls AdapterController. The array overload of AdapterController processes sources in
 * parallel, sharing one cluster status dictionary across all sources and giving each source a
 * fresh source status dictionary. The per-source overload picks an adapter by element name, then
 * by name predicate, then by node type. Adapters share state through SourceStatus: buffered
 * whitespace, cached arguments and captured text values. Failed sources are noted as "@COPY2EX|"
 * and "@DELETE|" entries, which GZIP2GZIP later turns into file copies and deletions.
 */
namespace SOLDERA.Common.API.StreamAdapter.XmlModification
{
    using SOLDERA.Common.API.StreamAdapter.StatementUp;
    using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
    using SOLDERALog;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml;
    using Toenda.Foundation.IO.Compression;

    public static class XmlAdapter
    {
        /// <summary>
        /// The operator carries the reader and writer pair for one source. The operand carries the
        /// current node's snapshot, the expression map and the two status dictionaries. An adapter
        /// may advance the reader itself, and the read loop continues from wherever it leaves it.
        /// </summary>
        public delegate void NodeAdapter(AdapterOperator @operator, AdapterOperand operand);

        /// <summary>
        /// Used as the fallback when a caller passes no reader settings factory; it yields default
        /// settings.
        /// </summary>
        public static XmlReaderSettings FactorXmlReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            return settings;
        }

        /// <summary>
        /// Used as the fallback when a caller passes no writer settings factory; it yields default
        /// settings.
        /// </summary>
        public static XmlWriterSettings FactorXmlWriterSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            return settings;
        }

        /// <summary>
        /// Writes a whole element in one call: a start tag named after the record, the attributes,
        /// the value through the given callback, then the end tag. The callback decides whether the
        /// value is escaped or written raw.
        /// </summary>
        public static void WriteElement(AdapterOperator @operator, RecordElement record, Action<SourceAccessor<XmlWriter, string>, string> write)
        {
            XmlWriter writer = @operator.Writer.Accessor;
            writer.WriteStartElement(record.Name);
            // Attributes are copied from the reader's current node, not from the record. The
            // reader must therefore still be on the source element's start tag when this runs.
            writer.WriteAttributes(@operator.Reader.Accessor, false);
            write(@operator.Writer, record.Value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds an adapter that walks forward from the reader's current node, calling readAdapter
        /// on every node until the tag that closes the element named in the operand. It then calls
        /// endAdapter and stops with the reader on that closing node, so the outer loop's next Read
        /// moves past it. Nested elements with the same name are counted. For example, in
        /// &lt;a&gt;&lt;a/&gt;&lt;/a&gt; the depth goes 1, 2, back to 1 for the empty inner a, and
        /// reaches 0 at &lt;/a&gt;, which ends the scope.
        /// </summary>
        public static NodeAdapter FactorElementScopeAdapter(NodeAdapter readAdapter, NodeAdapter endAdapter)
        {
            return (@operator, operand) =>
             {
                 XmlReader reader = @operator.Reader.Accessor;
                 string queueName = operand.RecordElement.Name;
                 bool endOfScope = false;
                 // Depth starts at 0 and is raised at each start tag of the scope's name. An empty
                 // one has no matching end tag, so it is lowered again at once.
                 int branchDeep = 0;

                 // Lowers the depth and reports whether the scope has closed. Starting the adapter
                 // on an end tag of this name takes the depth from 0 to -1 and throws.
                 var branchCounter = new Func<bool>(() =>
                 {
                     branchDeep--;
                     if (branchDeep < 0)
                     {
                         throw new System.ArgumentException("deep should not less than zero");
                     }
                     else if (branchDeep == 0)
                     {
                         endOfScope = true;
                         return true;
                     }
                     return false;
                 });

                 while (true)
                 {
                     // Reset on every pass, so only the node that brings the depth to zero stops
                     // the loop.
                     endOfScope = false;
                     switch (reader.NodeType)
                     {
                         case XmlNodeType.Element:
                             if (reader.Name == queueName)
                             {
                                 branchDeep++;
                                 if (reader.IsEmptyElement == true)
                                 {
                                     branchCounter();
                                 }
                             }
                             break;

                         case XmlNodeType.EndElement:
                             if (reader.Name == queueName)
                             {
                                 branchCounter();
                             }
                             break;

                         default: break;
                     }

                     // readAdapter sees every node of the scope, including the closing one, before
                     // endAdapter runs.
                     readAdapter(@operator, operand);
                     if (endOfScope == true)
                     {
                         endAdapter(@operator, operand);
                         break;
                     }
                     reader.Read();
                 }
             };
        }

        /// <summary>
        /// Returns the arguments configured for the current element. The expression map value is
        /// split on whitespace and the first token is dropped, because that token names the
        /// adapter. For example, "X {0}-kg key1" yields ["{0}-kg", "key1"]. Results are cached per
        /// element name in a dictionary stored in SourceStatus under resourceKey, so each source
        /// splits each expression only once.
        /// </summary>
        public static string[] GetAdapterArguments(AdapterOperand operand, string resourceKey)
        {
            string elementName = operand.RecordElement.Name;
            IDictionary<string, object> sourceStatus = operand.SourceStatus;
            // The per-resource cache is created on first use. The lock matches the other adapters
            // that lock SourceStatus before adding keys.
            lock (sourceStatus)
            {
                if (sourceStatus.ContainsKey(resourceKey) == false) { sourceStatus.Add(resourceKey, new Dictionary<string, string[]>()); }
            }

            var argumentsMap = (IDictionary<string, string[]>)sourceStatus[resourceKey];
            lock (argumentsMap)
            {
                if (argumentsMap.ContainsKey(elementName) == false)
                {
                    // Split() with no arguments keeps empty entries. A doubled space, as in "X
                    // a", therefore yields ["", "a"].
                    argumentsMap.Add(elementName, operand.ExpressionMap[elementName].Split().Skip(1).ToArray());
                }
            }
            return argumentsMap[elementName];
        }

        /// <summary>
        /// Turns element-to-expression pairs into element-to-adapter pairs by looking up each
        /// expression's first whitespace token in adapterPointerMap. For example, {"price":
        /// "ReplaceElementTextAdapter 0"} maps "price" to
        /// adapterPointerMap["ReplaceElementTextAdapter"].
        /// </summary>
        public static IDictionary<string, NodeAdapter> FactorAdapterMap(IDictionary<string, string> expressionMap, IDictionary<string, NodeAdapter> adapterPointerMap)
        {
            return expressionMap.ToDictionary(item => item.Key, item => adapterPointerMap[item.Value.Split()[0]]);
        }

        #region Readers and Writers factor

        /// <summary>
        /// Plain XML variant. It sets up file-backed readers and writers and delegates to
        /// File2File, with no nesting name per output.
        /// </summary>
        public static void Xml2Xml(string inputFolder, string[] inputFiles, string outputFolder,
                              Func<XmlReaderSettings> factorXmlReaderSettings,
                              Func<XmlWriterSettings> factorXmlWriterSettings,
                              AdapterOperand adapterOperand,
                              IDictionary<string, NodeAdapter> adapterMapByName,
                              IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                              IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
                              ParallelOptions transParallelOptions = null, int? inputFetchSize = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            // A null settings factory falls back to the default settings factories above.
            factorXmlReaderSettings = (factorXmlReaderSettings ?? FactorXmlReaderSettings);
            factorXmlWriterSettings = (factorXmlWriterSettings ?? FactorXmlWriterSettings);

            // Collects every reader and writer opened by the factories so clearResources can
            // dispose them. The factories may run on several threads, which is why every access
            // locks the list.
            List<Tuple<IDisposable>> disposables = new List<Tuple<IDisposable>>();
            Func<string, SourceAccessor<XmlReader, string>> factorReader = src =>
            {
                FileStream fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                XmlReader reader = XmlReader.Create(fs, factorXmlReaderSettings());

                lock (disposables)
                {
                    disposables.Add(new Tuple<IDisposable>(reader));
                }

                return new SourceAccessor<XmlReader, string>(reader, src);
            };

            // Item1 is the output path. Item2, the nesting name, is not used for plain XML.
            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter = src =>
            {
                FileStream fs = new FileStream(src.Item1, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                XmlWriter writer = XmlWriter.Create(fs, factorXmlWriterSettings());

                lock (disposables)
                {
                    disposables.Add(new Tuple<IDisposable>(writer));
                    // The writer is added before its FileStream. clearResources disposes in list
                    // order, so the writer flushes before its stream closes.
                    disposables.Add(new Tuple<IDisposable>(fs));
                }
                return new SourceAccessor<XmlWriter, string>(writer, src.Item1);
            };

            // Disposes every registered object in registration order. A failing Dispose is only
            // logged, so the remaining objects are still disposed.
            Action clearResources = () =>
            {
                lock (disposables)
                {
                    foreach (var tuple in disposables.ToArray())
                    {
                        if (tuple != null)
                            foreach (var dispose in new IDisposable[] { tuple.Item1 })
                            {
                                try
                                {
                                    if (dispose != null) dispose.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    SOLDERALogger.DEFAULT.Warn("Dispose resource failed. ", ex);
                                }
                            }
                    }
                }
                GC.Collect();
            };

            using (new DisposableAction(clearResources))
            {
                // An explicit inputFiles array takes precedence over listing *.xml files in the
                // folder. inputFetchSize keeps only the first N paths, so a fetch size of 2 with 5
                // files processes 2.
                var folderToURIs_ = new Func<string, string[]>(folder =>
                {
                    var files = inputFiles == null ? Directory.GetFiles(folder, "*.xml") : inputFiles;
                    if (inputFetchSize != null) { return files.Take(inputFetchSize.Value).ToArray(); }
                    return files;
                });
                // Plain XML outputs have no nesting name, so null is always returned.
                var fromSrcGetWriterURI_ = new Func<string, string>(src => { return null; });
                var factorReader_ = ((Func<string, SourceAccessor<XmlReader, string>>)((src) => { return factorReader(src); }));
                var factorWriter_ = ((Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>>)((src) => { return factorWriter(src); }));

                XmlAdapter.File2File(
                    inputFolder, outputFolder, folderToURIs_, fromSrcGetWriterURI_, factorReader_, factorWriter_,
                    adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions, apiExtensionsDTO

                    );
            }
        }

        /// <summary>
        /// Gzip variant. Each input is decompressed into an XmlReader, and each output is written
        /// through a NamedGZipStream that carries the entry name read from the matching input.
        /// After processing, recorded failures are turned into copies and deletions.
        /// </summary>
        public static void GZIP2GZIP(string inputFolder, string[] inputFiles, string outputFolder,
                                     Func<XmlReaderSettings> factorXmlReaderSettings,
                                     Func<XmlWriterSettings> factorXmlWriterSettings,
                                     AdapterOperand adapterOperand,
                                     IDictionary<string, NodeAdapter> adapterMapByName,
                                     IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                                     IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
                                     ParallelOptions transParallelOptions = null, int? inputFetchSize = null, APIExtensionsDTO apiExtensionsDTO = null)
        {
            factorXmlReaderSettings = (factorXmlReaderSettings ?? FactorXmlReaderSettings);
            factorXmlWriterSettings = (factorXmlWriterSettings ?? FactorXmlWriterSettings);

            // Each tuple holds the three layered objects opened for one reader or one writer.
            List<Tuple<IDisposable, IDisposable, IDisposable>> disposables = new List<Tuple<IDisposable, IDisposable, IDisposable>>();
            Func<string, SourceAccessor<XmlReader, string>> factorReader = src =>
            {
                FileStream fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                GZipStream zipStream = new GZipStream(fs, CompressionMode.Decompress);
                XmlReader reader = XmlReader.Create(zipStream, factorXmlReaderSettings());

                lock (disposables)
                {
                    // Stored outermost-first: reader, decompression stream, file.
                    disposables.Add(new Tuple<IDisposable, IDisposable, IDisposable>(reader, zipStream, fs));
                }

                return new SourceAccessor<XmlReader, string>(reader, src);
            };

            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter = src =>
            {
                FileStream fs = new FileStream(src.Item1, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                // src.Item2 is the entry name resolved for the source by aheadNestingNameMap.
                NamedGZipStream zipStream = new NamedGZipStream(fs, src.Item2, true);
                XmlWriter writer = XmlWriter.Create(zipStream, factorXmlWriterSettings());

                lock (disposables)
                {
                    // Stored file-first, the reverse of the reader tuple. The disposal loop walks
                    // Item3 to Item1, so for writers the XmlWriter is disposed first and then the
                    // gzip stream, with the file last.
                    disposables.Add(new Tuple<IDisposable, IDisposable, IDisposable>(fs, zipStream, writer));
                }
                return new SourceAccessor<XmlWriter, string>(writer, src.Item1);
            };
            Action clearResources = () =>
            {
                lock (disposables)
                {
                    foreach (var tuple in disposables.ToArray())
                    {
                        if (tuple != null)
                            foreach (var dispose in new IDisposable[] { tuple.Item3, tuple.Item2, tuple.Item1 })
                            {
                                try
                                {
                                    if (dispose != null) dispose.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    SOLDERALogger.DEFAULT.Warn("Dispose resource failed. ", ex);
                                }
                            }
                    }
                }
                GC.Collect();
            };

            using (new DisposableAction(clearResources))
            {
                // Filled inside folderToURIs_. File2File calls that before it resolves any nesting
                // name, so the map is ready when fromSrcGetWriterURI_ reads it.
                IDictionary<string, string> aheadNestingNameMap = null;

                var folderToURIs_ = new Func<string, string[]>(folder =>
                {
                    if (inputFiles == null)
                        SOLDERALogger.DEFAULT.Info("GZip2GZip inputfolder:" + folder);
                    else
                        SOLDERALogger.DEFAULT.Info("GZip2GZip inputFiles:" + string.Join(",", inputFiles.Take(3).ToArray()) + "...");

                    // Unlike Xml2Xml, every file in the folder is taken, whatever its extension.
                    var files = inputFiles == null ? Directory.GetFiles(folder, "*.*") : inputFiles;
                    if (inputFetchSize != null) { files = files.Take(inputFetchSize.Value).ToArray(); }

                    // A path listed twice in inputFiles makes ToDictionary throw, because keys
                    // must be distinct.
                    aheadNestingNameMap = files.ToDictionary(src => src, src =>
                    {
                        using (var file = File.OpenRead(src))
                        {
                            string entryName = null;
                            try
                            {
                                // Reads the path stored in the first gzip entry. Any failure is
                                // swallowed and handled by the fallback below.
                                entryName = GZipEntry.GetEntries(file).First().FilePath;
                            }
                            catch
                            {
                            }
                            // Falls back to the file name without its extension. For example,
                            // "in/orders.gz" gives "orders".
                            if (string.IsNullOrEmpty(entryName) == true) { entryName = Path.GetFileNameWithoutExtension(src); }
                            return entryName;
                        }
                    });
                    return files;
                });
                var fromSrcGetWriterURI_ = ((Func<string, string>)((src) => { return aheadNestingNameMap[src]; }));
                var factorReader_ = ((Func<string, SourceAccessor<XmlReader, string>>)((src) => { return factorReader(src); }));
                var factorWriter_ = ((Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>>)((src) => { return factorWriter(src); }));

                XmlAdapter.File2File(
                    inputFolder, outputFolder, folderToURIs_, fromSrcGetWriterURI_, factorReader_, factorWriter_,
                    adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions, apiExtensionsDTO
                    );
            }

            // Runs after the transform. Each "@COPY2EX|path" entry is replaced by
            // "path>destination", and the input is copied into PathInputException, overwriting any
            // file already there. For example, "@COPY2EX|in/a.gz" with PathInputException "ex"
            // becomes "in/a.gz>ex/a.gz". ToArray snapshots the matches so the collection can be
            // edited inside the loop.
            foreach (var excptItem in (apiExtensionsDTO?.CollInputException ?? Enumerable.Empty<string>()).Where(ii => ii.StartsWith("@COPY2EX|")).ToArray())
            {
                apiExtensionsDTO.CollInputException.Remove(excptItem);
                var excptArg = excptItem.Substring("@COPY2EX|".Length);

                SOLDERALogger.DEFAULT.WarnFormat("Copying {0} to {1}.", excptArg, apiExtensionsDTO.PathInputException);
                var newArg = Path.Combine(apiExtensionsDTO.PathInputException, Path.GetFileName(excptArg));
                apiExtensionsDTO.CollInputException.Add(excptArg + ">" + newArg);
                File.Copy(excptArg, newArg, true);
            }

            // Each "@DELETE|path" entry is replaced by "path>" and that output file is deleted.
            // This follows the copies, so inputs are copied before the failed outputs are removed.
            foreach (var excptItem in (apiExtensionsDTO?.CollInputException ?? Enumerable.Empty<string>()).Where(ii => ii.StartsWith("@DELETE|")).ToArray())
            {
                apiExtensionsDTO.CollInputException.Remove(excptItem);
                var excptArg = excptItem.Substring("@DELETE|".Length);

                SOLDERALogger.DEFAULT.WarnFormat("Deleting {0}.", excptArg);
                apiExtensionsDTO.CollInputException.Add(excptArg + ">");
                File.Delete(excptArg);
            }
        }

        /// <summary>
        /// Lists the sources, then pairs each with its output path, the output folder plus the
        /// source's file name, and with the nesting name from factorNestingName. For example,
        /// "in/a.gz" and outputFolder "out" give ("out/a.gz", nesting name).
        /// </summary>
        public static void File2File(string inputFolder, string outputFolder,
                                     Func<string, string[]> folderToURIs,
                                     Func<string, string> factorNestingName,
                                     Func<string, SourceAccessor<XmlReader, string>> factorReader,
                                     Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter,
                            AdapterOperand adapterOperand,
                            IDictionary<string, NodeAdapter> adapterMapByName,
                            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
                               ParallelOptions transParallelOptions, APIExtensionsDTO apiExtensionsDTO)
        {

            // Called first; GZIP2GZIP depends on this call filling its nesting name map before
            // getWriterURI runs.
            var srcURIs = folderToURIs(inputFolder);
            var getWriterURI = ((Func<string, Tuple<string, string>>)(uri => new Tuple<string, string>(Path.Combine(outputFolder, Path.GetFileName(uri)), factorNestingName(uri))));

            srcURIs.AdapterController(
                getWriterURI,
                factorReader,
                factorWriter,
                 adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions, apiExtensionsDTO);
        }

        #endregion

        #region AdapterController

        /// <summary>
        /// Wraps each source path in a deferred reader factory, so a file is opened only when the
        /// parallel loop reaches it. The output is derived from the opened reader's Source.
        /// </summary>
        public static void AdapterController(this string[] srcURIs, Func<string /*source*/, Tuple<string, string>/*writerURI,AheadNestingName*/> getWriterURI,
                            Func<string, SourceAccessor<XmlReader, string>> factorReader,
                            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter,

                            AdapterOperand adapterOperand,
                            IDictionary<string, NodeAdapter> adapterMapByName,
                            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,

                           ParallelOptions transParallelOptions, APIExtensionsDTO apiExtensionsDTO
                            )
        {
            var transFactorReaders =
                (from source in srcURIs
                 select new Func<SourceAccessor<XmlReader, string>>(() => { return factorReader(source); })).ToArray();

            var factorWriter_ = new Func<SourceAccessor<XmlReader, string>, SourceAccessor<XmlWriter, string>>(
                reader =>
                {
                    return factorWriter(getWriterURI(reader.Source));
                });
            AdapterController(transFactorReaders, factorWriter_, adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions, apiExtensionsDTO);
        }

        /// <summary>
        /// Runs one transform per reader factory in parallel. All sources share clusterStatus,
        /// while each source gets its own new sourceStatus.
        /// </summary>
        public static void AdapterController(Func<SourceAccessor<XmlReader, string>>[] factorReaders,
                            Func<SourceAccessor<XmlReader, string>, SourceAccessor<XmlWriter, string>> factorWriter,

                            AdapterOperand adapterOperand,
                            IDictionary<string, NodeAdapter> adapterMapByName,
                            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,

                           ParallelOptions transParallelOptions, APIExtensionsDTO apiExtensionsDTO
            )
        {
            int recommendedMDOP = SuggestionsHelper.RecommendParallelMDOP("Auto");
            // Without caller options, parallelism is the smaller of the recommended value and the
            // number of sources, or 1 when there are none. For example, a recommendation of 8 with
            // 3 sources gives 3.
            transParallelOptions = transParallelOptions ?? new ParallelOptions { MaxDegreeOfParallelism = factorReaders.Length == 0 ? 1 : (recommendedMDOP < factorReaders.Length ? recommendedMDOP : factorReaders.Length) };
            transParallelOptions = SuggestionsHelper.RecommendParallelOptions(transParallelOptions, "Adapter MDOP:{0}");

            var clusterStatus = new Dictionary<string, object>();
            var sourceAction = (Action<Func<SourceAccessor<XmlReader, string>>>)((factorReader) =>
            {
                string id = "";
                SourceAccessor<XmlReader, string> reader = null;
                SourceAccessor<XmlWriter, string> writer = null;

                try
                {
                    // If the reader factory throws, no writer is created, so only the input copy
                    // is recorded.
                    reader = factorReader();
                    writer = factorWriter(reader);
                    // id is set only after both factories succeed. A failure while opening streams
                    // therefore reports an empty id.
                    id = reader.Source;
                    AdapterController(reader, writer,
                       clusterStatus, new Dictionary<string, object>(), adapterOperand.ExpressionMap,
                       adapterMapByName, adapterMapByFunc, adapterMapByType);
                }
                catch (Exception ex)
                {
                    // Records the input for copying and the output for deletion. GZIP2GZIP acts on
                    // these marker prefixes after all sources finish.
                    if (reader != null && apiExtensionsDTO != null) apiExtensionsDTO.CollInputException.Add("@COPY2EX|" + reader.Source);
                    if (writer != null && apiExtensionsDTO != null) apiExtensionsDTO.CollInputException.Add("@DELETE|" + writer.Source);

                    throw new Exception(String.Format("Stream issue catched, no further operation performed. this document maybe skipped. {0}", id), ex);
                }
            });

            // Failures are logged and swallowed per source, so one bad file does not stop the
            // others.
            Parallel.ForEach(factorReaders, transParallelOptions, (factorReader) =>
            {
                try
                {
                    sourceAction(factorReader);
                }
                catch (Exception ex) { SOLDERALogger.DEFAULT.Warn("source action failed", ex); }
            });
        }

        /// <summary>
        /// Reads one source to its end, dispatching each node the loop lands on. A node for which
        /// no adapter is found is not written to the output.
        /// </summary>
        public static void AdapterController(SourceAccessor<XmlReader, string> reader, SourceAccessor<XmlWriter, string> writer,
                             IDictionary<string, object> clusterStatus, IDictionary<string, object> sourceStatus,
                             IDictionary<string, string> adapterExpressionMap,
                             IDictionary<string, NodeAdapter> adapterMapByName,
                             IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
                             IDictionary<XmlNodeType, NodeAdapter> adapterMapByType
            )
        {
            while (reader.Accessor.Read())
            {
                // First choice is an exact match on the node name. End tags share their element's
                // name, so an element-name adapter also receives the closing tag.
                NodeAdapter func = adapterMapByName.ContainsKey(reader.Accessor.Name) == true ?
                                   adapterMapByName[reader.Accessor.Name] : null;
                if (func == null)
                {
                    // Second choice is the first predicate that accepts the name, in the
                    // dictionary's enumeration order. When none matches, FirstOrDefault returns a
                    // pair whose Key is null.
                    var suitNAdapter = adapterMapByFunc.FirstOrDefault(rel => rel.Key(reader.Accessor.Name));
                    if (suitNAdapter.Key != null)
                    {
                        func = suitNAdapter.Value;
                    }
                }

                // Last choice is the adapter for the node type.
                func = func ?? (adapterMapByType.ContainsKey(reader.Accessor.NodeType) ? adapterMapByType[reader.Accessor.NodeType] : null);

                if (func != null)
                {
                    // Each call gets fresh operator and operand objects. The record is a snapshot
                    // of the node's type, name and value taken before the adapter moves the
                    // reader.
                    func(new AdapterOperator
                    {
                        Reader = reader,
                        Writer = writer
                    }, new AdapterOperand
                    {
                        RecordElement = new RecordElement
                        {
                            NodeType = reader.Accessor.NodeType,
                            Name = reader.Accessor.Name,
                            Value = reader.Accessor.Value
                        },
                        ExpressionMap = adapterExpressionMap,
                        ClusterStatus = clusterStatus,
                        SourceStatus = sourceStatus
                    });
                }
            };
        }
        #endregion

        #region Library for adapter macro
        /// <summary>
        /// Records an element as a flat sequence: the element, one record per attribute, the value
        /// of the first child node when the element is not empty, and an EndElement marker. For
        /// example, &lt;price cur="EUR"&gt;10&lt;/price&gt; yields Element(price), Attribute(cur,
        /// EUR), Text(10), EndElement with IsEmptyElement false. Only the first child is captured,
        /// and the reader is left on it. Any other node type becomes a single record.
        /// </summary>
        public static void RecordElementMacro(this XmlReader reader, IList<RecordElement> records)
        {
            lock (records)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Read before moving through the attributes, because once the reader sits on
                    // an attribute the element's emptiness can no longer be queried.
                    bool isEmptyElement = reader.IsEmptyElement;
                    RecordElement recordElement = null;
                    var name = reader.Name;
                    var value = reader.Value;
                    recordElement = new RecordElement { NodeType = XmlNodeType.Element, Name = name, Value = value };
                    records.Add(recordElement);

                    for (int i = 0, n = reader.AttributeCount; i < n; i++)
                    {
                        reader.MoveToAttribute(i);
                        records.Add(new RecordElement { NodeType = XmlNodeType.Attribute, Name = reader.Name, Value = reader.Value });
                    }

                    if (!isEmptyElement)
                    {
                        // After the attribute loop the reader is on an attribute; MoveToContent
                        // returns it to the owning element, and Read then steps to the first
                        // child.
                        reader.MoveToContent();
                        reader.Read();

                        var s = reader.Value;
                        records.Add(new RecordElement { NodeType = XmlNodeType.Text, Value = reader.Value });
                    }
                    var name_ = ""; var value_ = "";
                    // The end marker has an empty name and value; its IsEmptyElement flag tells
                    // whether the source element had a closing tag.
                    records.Add(new RecordElement { NodeType = XmlNodeType.EndElement, IsEmptyElement = isEmptyElement, Name = name_, Value = value_ });
                }
                else
                {
                    records.Add(new RecordElement { NodeType = reader.NodeType, Name = reader.Name, Value = reader.Value });
                }
            }
        }

        /// <summary>
        /// Replays recorded nodes by sending each one, on a cloned operand carrying that record, to
        /// the adapter registered for its node type. The map must therefore have an entry for every
        /// node type in the records.
        /// </summary>
        public static void PlayElementMacro(AdapterOperator @operator, AdapterOperand operand, IDictionary<XmlNodeType, NodeAdapter> adapterMapByType, RecordElement[] records)
        {
            foreach (var record in records)
            {
                var tmpOperand = operand.Clone();
                tmpOperand.RecordElement = record;
                adapterMapByType[record.NodeType](@operator, tmpOperand);
            }
        }

        #endregion

        #region Circle adapters

        public static readonly NodeAdapter OverwriteRecordElement2SourceStatusAdapter = new NodeAdapter((@operator, operand) =>
        {
            if (operand.RecordElement.NodeType == XmlNodeType.Element)
            {
                Action<AdapterOperator, RecordElement[]> playElementMacro = (optr, records) =>
                {
                    var elementNames = records.Where(r => r.NodeType == XmlNodeType.Element);
                    // With no element record the key uses "NO_ELEMENT"; with no text record the
                    // stored value is "NO_VALUE".
                    var element = elementNames.FirstOrDefault() ?? new RecordElement { Name = "NO_ELEMENT", Value = "" };

                    var values = records.Where(r => r.NodeType == XmlNodeType.Text);
                    var value = values.FirstOrDefault() ?? new RecordElement { Name = "", Value = "NO_VALUE" };


                    // During playback the reader has already moved past the element, and
                    // attributes arrive as their own records. The start tag is therefore written
                    // by StartElementAdapter alone, rather than by the default adapter that copies
                    // attributes from the reader.
                    var adapterMapByType = DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
                    {
                        switch (item.Key)
                        {
                            case XmlNodeType.Element:
                                return StartElementAdapter;
                            default:
                                return item.Value;
                        }
                    });

                    PlayElementMacro(optr, operand, adapterMapByType, records);

                    lock (operand.SourceStatus)
                    {
                        operand.SourceStatus["@OverwriteRecordElement2SourceStatusAdapter@" + element.Name] = value.Value;
                    }
                };
                {
                    var records = new List<RecordElement>();
                    @operator.Reader.Accessor.RecordElementMacro(records);
                    playElementMacro(@operator, records.ToArray());
                }
            }

        });


        public static readonly NodeAdapter ReplaceElementTextWithStatusAdapter = new NodeAdapter((@operator, operand) =>
        {
            var args = GetAdapterArguments(operand, "@ReplaceElementTextWithStatusAdapter_Args");
            var textFormat = args[0];
            var statusKey = args[1];

            var tmpOperand_01 = operand.Clone();
            tmpOperand_01.RecordElement = new RecordElement { Name = operand.RecordElement.Name, Value = string.Format(textFormat, operand.SourceStatus[statusKey]) };
            // Written while the reader is still on the start tag, so the attributes are copied
            // before the skip moves the reader.
            WriteElementAndTextAdapter(@operator, tmpOperand_01);

            var tmpOperand_02 = operand.Clone();
            SkipElementAndInnerAdapter(@operator, tmpOperand_02);
        });

        /// <summary>
        /// Writes the element with the second whitespace token of its expression as literal text,
        /// then skips the original content. For example, "ReplaceElementTextAdapter N/A" turns the
        /// element into &lt;e&gt;N/A&lt;/e&gt;.
        /// </summary>
        public static readonly NodeAdapter ReplaceElementTextAdapter = new NodeAdapter((@operator, operand) =>
        {
            var elmName = operand.RecordElement.Name;

            var tmpOperand_01 = operand.Clone();
            tmpOperand_01.RecordElement = new RecordElement { Name = operand.RecordElement.Name, Value = operand.ExpressionMap[elmName].Split()[1] };
            WriteElementAndTextAdapter(@operator, tmpOperand_01);

            var tmpOperand_02 = operand.Clone();
            SkipElementAndInnerAdapter(@operator, tmpOperand_02);
        });

        /// <summary>
        /// The value is written escaped, so markup characters appear as text.
        /// </summary>
        public static readonly NodeAdapter WriteElementAndTextAdapter = new NodeAdapter((@operator, operand) =>
         {
             WriteElement(@operator, operand.RecordElement, (w, v) => { w.Accessor.WriteString(v); });
         });

        /// <summary>
        /// The value is written unescaped, so it must already be well-formed markup.
        /// </summary>
        public static readonly NodeAdapter WriteElementAndXmlAdapter = new NodeAdapter((@operator, operand) =>
        {
            WriteElement(@operator, operand.RecordElement, (w, v) => { w.Accessor.WriteRaw(v); });
        });

        /// <summary>
        /// Closing the subtree reader leaves the reader on the element's end tag (or on an empty
        /// element); the read loop's next Read moves past it.
        /// </summary>
        public static readonly NodeAdapter SkipElementAndInnerWithoutFormatsAdapter = new NodeAdapter((@operator, operand) =>
        {
            // Nothing is written, so the element, its attributes and its content are dropped. No
            // name counting is needed, because the subtree reader tracks the nesting.
            @operator.Reader.Accessor.ReadSubtree().Close();
        });

        /// <summary>
        /// Consumes nodes up to the tag that closes the current element and writes none of them.
        /// Static fields are initialized in textual order; the replace adapters declared above read
        /// this field only when they run, after type initialization has finished.
        /// </summary>
        public static readonly NodeAdapter SkipElementAndInnerAdapter = FactorElementScopeAdapter(
            (@operator, operand) => { },
            (@operator, operand) => { }
            );
        #endregion

        #region Elements adapter
        /// <summary>
        /// Renames an element to args[0]. No attributes are copied. The adapter must receive both
        /// the start and the end tag, which happens when it is mapped by element name.
        /// </summary>
        public static readonly NodeAdapter ReplaceElementNameAdapter = new NodeAdapter((@operator, operand) =>
        {
            var args = GetAdapterArguments(operand, "@ReplaceElementNameAdapter_Args");

            var name = args[0];
            XmlReader reader = @operator.Reader.Accessor;
            XmlWriter writer = @operator.Writer.Accessor;
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    writer.WriteStartElement(name);
                    // A non-empty element stays open until this adapter sees its end tag.
                    if (reader.IsEmptyElement == false) break;
                    writer.WriteEndElement();
                    break;
                case XmlNodeType.EndElement:
                    // Closes whichever element the writer has open, which for this mapping is the
                    // renamed one.
                    writer.WriteFullEndElement();
                    break;

                default: break;
            }
        });
        #endregion

        #region Adapter map

        /// <summary>
        /// Copy adapters by node type. Node types missing here, such as comments, CDATA or
        /// processing instructions, are dropped unless a name or predicate adapter takes them.
        /// </summary>
        public static readonly IDictionary<XmlNodeType, NodeAdapter> DefaultAdapterMapByType = new Dictionary<XmlNodeType, NodeAdapter>
        {
            {XmlNodeType.Whitespace, new NodeAdapter((@operator, operand) => { 
                lock (operand.SourceStatus)
                {
                    if (operand.SourceStatus.ContainsKey("@WhitespaceRecord") == false) { operand.SourceStatus.Add("@WhitespaceRecord", new List<string>()); }
                    var WhitespaceRecord_ = (IList<string>)operand.SourceStatus["@WhitespaceRecord"];
                    lock (WhitespaceRecord_)
                    {
                        var s = operand.RecordElement.Value;
                        if (s.Contains("\n"))
                            WhitespaceRecord_.Clear();
                        WhitespaceRecord_.Add(operand.RecordElement.Value);
                    }
                } })},
            {XmlNodeType.Text, new NodeAdapter((@operator, operand) => { @operator.Writer.Accessor.WriteString(operand.RecordElement.Value); })},
            {XmlNodeType.EndElement, new NodeAdapter((@operator, operand) => { WriteWhitespaceRecordAdapter(@operator, operand); @operator.Writer.Accessor.WriteFullEndElement(); })},
            {XmlNodeType.XmlDeclaration, new NodeAdapter((@operator, operand) => { @operator.Writer.Accessor.WriteStartDocument(); })},
            {XmlNodeType.Element, new NodeAdapter((@operator, operand) =>
            {
                // Buffered whitespace is flushed before the start tag, keeping the source's
                // indentation.
                WriteWhitespaceRecordAdapter(@operator, operand);
                var reader = @operator.Reader.Accessor;
                var writer = @operator.Writer.Accessor;
                writer.WriteStartElement(operand.RecordElement.Name);
                writer.WriteAttributes(reader, false);

                // An empty element is closed at once, because the reader reports no end tag for
                // it. Otherwise it stays open for the EndElement adapter.
                if (reader.IsEmptyElement == true)
                {
                    writer.WriteEndElement();
                }


            })},
            {XmlNodeType.Attribute, new NodeAdapter((@operator, operand) => { @operator.Writer.Accessor.WriteAttributeString(operand.RecordElement.Name, operand.RecordElement.Value); })}
        };

        /// <summary>
        /// Writes the buffered whitespace as one string and empties the buffer. The buffer is
        /// created on first use, so a flush with nothing recorded writes an empty string.
        /// </summary>
        public static NodeAdapter WriteWhitespaceRecordAdapter = new NodeAdapter((@operator, operand) =>
        {
            IList<string> WhitespaceRecord_;
            lock (operand.SourceStatus)
            {
                if (operand.SourceStatus.ContainsKey("@WhitespaceRecord") == false) { operand.SourceStatus.Add("@WhitespaceRecord", new List<string>()); }
                WhitespaceRecord_ = (IList<string>)operand.SourceStatus["@WhitespaceRecord"];
            }

            @operator.Writer.Accessor.WriteWhitespace(string.Concat(WhitespaceRecord_));
            WhitespaceRecord_.Clear();
        });

        /// <summary>
        /// Writes only the start tag. It copies no attributes, does not close empty elements and
        /// does not flush buffered whitespace.
        /// </summary>
        public static readonly NodeAdapter StartElementAdapter = new NodeAdapter((@operator, operand) =>
        {
            @operator.Writer.Accessor.WriteStartElement(operand.RecordElement.Name);
        });
        #endregion
    }
}
