/*
 * Copies XML documents node by node from readers to writers, handing each node to a NodeAdapter
 * that may pass it through, skip it, buffer and replay it, or rewrite its name, text or
 * attributes. Xml2Xml reads plain .xml files and XSF2XSF reads gzip-compressed .xsf files; both
 * build reader and writer factories and hand them to File2File, which derives output paths and
 * calls the AdapterController overloads. The parallel overload runs one file per worker, sharing
 * one cluster status dictionary across all files and giving each file a fresh source status. The
 * single-file overload picks an adapter per node by exact name, then by predicate, then by node
 * type. Adapters keep per-file state such as pending whitespace, cached arguments and buffered
 * records in that source status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toenda.Foundation.IO.Compression;
using System.Threading.Tasks;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Xml.XPath;
using System.Reflection;
using SOLDERA.API.TORLENO.StatementUp;
using System.Data;
using SOLDERALog;
using SharpCompress.Common.GZip;

namespace SOLDERA.API.TORLENO.XSFxmlModification
{
    /// <summary>
    /// Each adapter is called with the reader on the node that selected it and may move the reader
    /// forward; the controller's next Read continues from wherever the adapter left it, so an
    /// adapter that consumes a whole element must stop on that element's last node.
    /// </summary>
    public static class XmlAdapter
    {
        /// <summary>
        /// Returns reader settings with every property at its default. It is used when a caller
        /// passes no factory, and each call makes a new instance, so readers never share a settings
        /// object.
        /// </summary>
        static XmlReaderSettings FactorXmlReaderSettings()
        {
            XmlReaderSettings result = new XmlReaderSettings()
            {
            };

            return result;
        }
        /// <summary>
        /// Returns writer settings with every property at its default, used as the fallback
        /// factory; a new instance is made for each writer.
        /// </summary>
        static XmlWriterSettings FactorXmlWriterSettings()
        {
            XmlWriterSettings result = new XmlWriterSettings()
            {
            };

            return result;
        }
        /// <summary>
        /// The operator carries the reader and writer accessors for the current file. The operand
        /// carries the current node as a RecordElement together with the expression map and the
        /// cluster and source status dictionaries.
        /// </summary>
        public delegate void NodeAdapter(AdapterOperator @operator, AdapterOperand operand);

        /// <summary>
        /// Writes one element named after the record. Attributes are copied from the reader's
        /// current node, so the reader must still be on the source start tag. The callback writes
        /// the record's value between the tags. If the callback writes nothing, WriteEndElement
        /// produces the self-closing form.
        /// </summary>
        public static void WriteElement(AdapterOperator @operator, RecordElement @record, Action<SourceAccessor<XmlWriter, string>, string> write)
        {
            var writer = @operator.Writer.Accessor;

            writer.WriteStartElement(@record.Name);

            // Passing false leaves out attributes that exist only as defaults from a DTD.
            writer.WriteAttributes(@operator.Reader.Accessor, false);

            write(@operator.Writer, @record.Value);

            writer.WriteEndElement();
        }
        /// <summary>
        /// Builds an adapter that consumes the whole element the reader is on. readAdapter sees
        /// every node from the start tag through the closing node, and endAdapter runs once after
        /// that closing node. The reader is left on the closing node: the end tag, or the start tag
        /// itself when the element is empty. Depth is tracked only for tags with the same name as
        /// the element that started the scope.
        /// </summary>
        public static NodeAdapter FactorElementScopeAdapter(NodeAdapter readAdapter, NodeAdapter endAdapter)
        {
            return new NodeAdapter((@operator, operand) =>
            {
                var reader = @operator.Reader.Accessor;
                var node = operand.RecordElement.Name;
                // Reset on every pass so that only the node just classified can end the scope.
                var endOfScope = false;
                // An empty element has no EndElement node, so its self-closing start tag is
                // counted up and straight back down. A full element starts at 0 and
                // is counted up when its own start tag is met.
                var branchDeep = 0;

                // Lowers the depth for a closing tag of the scope's name and reports when it
                // reaches zero. Going below zero throws, which happens when a matching end tag
                // comes before any matching start, for example when the adapter is entered on a
                // node other than that start tag.
                Func<bool> endHandler = () =>
                {
                    branchDeep--;
                    if (branchDeep < 0)
                    {
                        throw new ArgumentException("deep should not less than zero");
                    }
                    else if (branchDeep == 0)
                    {
                        endOfScope = true;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                };

                // Each pass classifies the current node, shows it to readAdapter and then either
                // finishes the scope or reads one node further. Nodes with other names only pass
                // through readAdapter.
                while (true)
                {
                    endOfScope = false;

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only tags with the scope's own name are counted. For <a><a/></a>,
                            // depth goes 1 at the outer start, 2 and back to 1 at the empty inner
                            // tag, and reaches 0 at </a>.
                            if (reader.Name == node)
                            {
                                branchDeep++;
                                if (reader.IsEmptyElement)
                                    endHandler();
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == node)
                                endHandler();
                            break;
                    }

                    // readAdapter runs before the end check, so the closing node is also passed to
                    // it, for example to be recorded, before endAdapter sees the full scope.
                    readAdapter(@operator, operand);

                    if (endOfScope)
                    {
                        endAdapter(@operator, operand);
                        break;
                    }
                    else
                    {
                        // The loop does not read past the closing node; the controller's own Read
                        // moves on from it.
                        reader.Read();
                    }
                }
            });
        }
        /// <summary>
        /// Returns the words that follow the adapter name in the expression for the current
        /// element, and caches them per element name in a dictionary stored under resourceKey in
        /// the source status. For example, the expression "Name A B" gives ["A", "B"]. The
        /// expression is split on whitespace, so an argument cannot contain spaces, and two spaces
        /// in a row give an empty argument. If the expression map has no entry for the element, a
        /// KeyNotFoundException is thrown.
        /// </summary>
        public static string[] GetAdapterArguments(AdapterOperand operand, string resourceKey)
        {
            var curElementName = operand.RecordElement.Name;
            var curSourceStatus = operand.SourceStatus;

            // The check and the add share one lock, so two callers on the same status cannot both
            // add the key; Dictionary.Add throws on a duplicate.
            lock (operand.SourceStatus)
                if (!curSourceStatus.ContainsKey(resourceKey))
                    curSourceStatus.Add(resourceKey, new Dictionary<string, string[]>());
            // Whatever is stored under resourceKey must be a string-to-string-array dictionary;
            // any other value there fails this cast.
            var curArgsByNameMap = (IDictionary<string, string[]>)curSourceStatus[resourceKey];

            lock (curArgsByNameMap)
                if (!curArgsByNameMap.ContainsKey(curElementName))
                    curArgsByNameMap.Add(curElementName, operand.ExpressionMap[curElementName].Split().Skip(1).ToArray());

            return curArgsByNameMap[curElementName];
        }
        /// <summary>
        /// Maps each element name to the adapter named by the first word of its expression. For
        /// example, "hardwaredata" with the expression "ReplaceElementNameAdapter HWD" maps to the
        /// ReplaceElementNameAdapter entry. If a first word is missing from adapterPointerMap, a
        /// KeyNotFoundException is thrown while the map is built, before any file is read.
        /// </summary>
        public static IDictionary<string, NodeAdapter> FactorAdapterMap(IDictionary<string, string> expressionMap, IDictionary<string, NodeAdapter> adapterPointerMap)
        {
            return expressionMap.ToDictionary(item => item.Key, item =>
            {
                var action = item.Value;
                return adapterPointerMap[action.Split()[0]];
            });
        }

        /// <summary>
        /// Transforms plain XML files from inputFolder, or from inputFiles when given, into
        /// outputFolder under the same file names. Null settings factories fall back to the
        /// defaults, and inputFetchSize, when set, keeps only the first that many inputs.
        /// </summary>
        public static void Xml2Xml(string inputFolder, string[] inputFiles, string outputFolder,
            Func<XmlReaderSettings> factorXmlReaderSettings, Func<XmlWriterSettings> factorXmlWriterSettings,
            AdapterOperand adapterOperand,
            IDictionary<string, NodeAdapter> adapterMapByName,
            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
            ParallelOptions transParallelOptions = null,
            int? inputFetchSize = null)
        {
            factorXmlReaderSettings = factorXmlReaderSettings ?? new Func<XmlReaderSettings>(FactorXmlReaderSettings);
            factorXmlWriterSettings = factorXmlWriterSettings ?? new Func<XmlWriterSettings>(FactorXmlWriterSettings);

            // Filled from worker threads under a lock, and disposed together when the using block
            // ends, whether File2File returns or throws.
            var disposables = new List<Tuple<IDisposable>>();

            Func<string, SourceAccessor<XmlReader, string>> factorReader = (src) =>
            {
                // FileShare.ReadWrite lets other processes keep the file open for reading or
                // writing while it is read here.
                var fileStream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var reader = XmlReader.Create(fileStream, factorXmlReaderSettings());

                lock (disposables)
                    disposables.Add(new Tuple<IDisposable>(reader));

                // The accessor's Source is the input path; File2File later takes its file name to
                // build the output path.
                return new SourceAccessor<XmlReader, string>(reader, src);
            };
            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter = (dst) =>
            {
                // FileMode.Create replaces any existing output file of the same name.
                var fileStream = new FileStream(dst.Item1, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                var writer = XmlWriter.Create(fileStream, factorXmlWriterSettings());

                lock (disposables)
                {
                    disposables.Add(new Tuple<IDisposable>(writer));
                    disposables.Add(new Tuple<IDisposable>(fileStream));
                }

                return new SourceAccessor<XmlWriter, string>(writer, dst.Item1);
            };

            // The cleanup lambda disposes every registered object; exceptions thrown while
            // disposing are caught and discarded.
            using (new DisposableAction(() =>
            {
                try
                {
                    lock (disposables)
                        foreach (var item in disposables.ToArray())
                            if (item != null && item.Item1 != null)
                                item.Item1.Dispose();
                }
                catch
                {
                }
            }))
            {
                XmlAdapter.File2File(inputFolder, outputFolder,
                    (folder) =>
                    {
                        // A non-null inputFiles list is used as given and the folder is not
                        // scanned; otherwise every *.xml file directly in the folder is taken.
                        var files = inputFiles == null ? Directory.GetFiles(folder, "*.xml") : inputFiles;
                        if (inputFetchSize.HasValue)
                            return files.Take(inputFetchSize.Value).ToArray();
                        return files;
                    },
                    (src) => null,
                    (src) => factorReader(src),
                    (dst) => factorWriter(dst),
                    adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions);
            }
        }

        /// <summary>
        /// Same flow as Xml2Xml for gzip-compressed .xsf files. Readers decompress through
        /// GZipStream, and writers compress through NamedGZipStream, which receives the entry name
        /// found in the matching source archive.
        /// </summary>
        public static void XSF2XSF(string inputFolder, string[] inputFiles, string outputFolder,
            Func<XmlReaderSettings> factorXmlReaderSettings, Func<XmlWriterSettings> factorXmlWriterSettings,
            AdapterOperand adapterOperand,
            IDictionary<string, NodeAdapter> adapterMapByName,
            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
            ParallelOptions transParallelOptions = null,
            int? inputFetchSize = null)
        {
            factorXmlReaderSettings = factorXmlReaderSettings ?? new Func<XmlReaderSettings>(FactorXmlReaderSettings);
            factorXmlWriterSettings = factorXmlWriterSettings ?? new Func<XmlWriterSettings>(FactorXmlWriterSettings);

            // Each tuple holds a reader or writer together with the gzip and file streams beneath
            // it, so all three can be disposed together.
            var disposables = new List<Tuple<IDisposable, IDisposable, IDisposable>>();

            Func<string, SourceAccessor<XmlReader, string>> factorReader = (src) =>
            {
                var fileStream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var zipStream = new System.IO.Compression.GZipStream(fileStream, System.IO.Compression.CompressionMode.Decompress);
                var reader = XmlReader.Create(zipStream, factorXmlReaderSettings());

                lock (disposables)
                    disposables.Add(new Tuple<IDisposable, IDisposable, IDisposable>(reader, zipStream, fileStream));

                return new SourceAccessor<XmlReader, string>(reader, src);
            };
            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter = (dst) =>
            {
                var fileStream = new FileStream(dst.Item1, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                // dst.Item2 is the nesting name that the File2File callback resolved from the
                // source file.
                var zipStream = new NamedGZipStream(fileStream, dst.Item2, true);
                var writer = XmlWriter.Create(zipStream, factorXmlWriterSettings());

                lock (disposables)
                    disposables.Add(new Tuple<IDisposable, IDisposable, IDisposable>(fileStream, zipStream, writer));

                return new SourceAccessor<XmlWriter, string>(writer, dst.Item1);
            };

            using (new DisposableAction(() =>
            {
                try
                {
                    lock (disposables)
                        foreach (var item in disposables.ToArray())
                        {
                            if (item != null)
                            {
                                // Item3 is disposed first. For writer tuples Item3 is the
                                // XmlWriter, so its buffered output goes into the gzip stream
                                // before that stream and the file are closed.
                                if (item.Item3 != null)
                                    item.Item3.Dispose();
                                if (item.Item2 != null)
                                    item.Item2.Dispose();
                                if (item.Item1 != null)
                                    item.Item1.Dispose();
                            }
                        }
                }
                catch
                {
                }
            }))
            {
                // Filled inside the folder callback. File2File calls that callback before any
                // writer is made, so the map is complete by the time the nesting-name callback
                // reads it.
                IDictionary<string, string> aheadNestingNameMap = null;

                XmlAdapter.File2File(inputFolder, outputFolder,
                    (folder) =>
                    {
                        // For an explicit list, only the first three paths are logged.
                        if (inputFiles == null)
                            SOLDERALogger.DEFAULT.Info("XSF2XSF inputfolder:" + folder);
                        else
                            SOLDERALogger.DEFAULT.Info("XSF2XSF inputFiles:" + string.Join(",", inputFiles.Take(3).ToArray()) + "...");

                        // Same selection as Xml2Xml, but with the *.xsf pattern when scanning the
                        // folder.
                        var files = inputFiles == null ? Directory.GetFiles(folder, "*.xsf") : inputFiles;
                        if (inputFetchSize.HasValue)
                            files = files.Take(inputFetchSize.Value).ToArray();

                        // the name nested inside each gzip archive, falling back to the file name
                        aheadNestingNameMap = files.ToDictionary(src => src, src =>
                        {
                            using (var stream = File.OpenRead(src))
                            {
                                string nestingName = null;
                                try
                                {
                                    nestingName = GZipEntry.GetEntries(stream).First().FilePath;
                                }
                                catch
                                {
                                }
                                if (string.IsNullOrEmpty(nestingName))
                                    nestingName = Path.GetFileNameWithoutExtension(src);
                                return nestingName;
                            }
                        });

                        return files;
                    },
                    (src) => aheadNestingNameMap[src],
                    (src) => factorReader(src),
                    (dst) => factorWriter(dst),
                    adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions);

                // Forces a full collection once all files have been processed, before the using
                // block disposes the streams.
                GC.Collect();
            }
        }

        /// <summary>
        /// Resolves the input list from the folder, then runs the controller with an output rule:
        /// each source path maps to outputFolder joined with its file name, paired with its nesting
        /// name. For example, "in/x.xsf" with outputFolder "out" becomes ("out/x.xsf", nesting name
        /// of "in/x.xsf").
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
            ParallelOptions transParallelOptions)
        {
            var srcURIs = folderToURIs(inputFolder);

            Func<string, Tuple<string, string>> getWriterURI = (uri) =>
                new Tuple<string, string>(Path.Combine(outputFolder, Path.GetFileName(uri)), factorNestingName(uri));

            XmlAdapter.AdapterController(srcURIs, getWriterURI, factorReader, factorWriter,
                adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions);
        }

        /// <summary>
        /// Wraps each URI in a deferred reader factory, so a file is opened only when a worker
        /// picks it up. The writer is derived from the reader's Source through getWriterURI.
        /// </summary>
        public static void AdapterController(this string[] srcURIs,
            Func<string, Tuple<string, string>> getWriterURI,
            Func<string, SourceAccessor<XmlReader, string>> factorReader,
            Func<Tuple<string, string>, SourceAccessor<XmlWriter, string>> factorWriter,
            AdapterOperand adapterOperand,
            IDictionary<string, NodeAdapter> adapterMapByName,
            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
            ParallelOptions transParallelOptions)
        {
            var factorReaders = srcURIs
                .Select(source => new Func<SourceAccessor<XmlReader, string>>(() => factorReader(source)))
                .ToArray();

            Func<SourceAccessor<XmlReader, string>, SourceAccessor<XmlWriter, string>> factorWriterByReader =
                (reader) => factorWriter(getWriterURI(reader.Source));

            XmlAdapter.AdapterController(factorReaders, factorWriterByReader,
                adapterOperand, adapterMapByName, adapterMapByFunc, adapterMapByType, transParallelOptions);
        }

        /// <summary>
        /// Runs every reader factory through Parallel.ForEach. One cluster status dictionary is
        /// shared by all files, each file gets a new source status, and a failure in one file is
        /// logged without stopping the others.
        /// </summary>
        public static void AdapterController(Func<SourceAccessor<XmlReader, string>>[] factorReaders,
            Func<SourceAccessor<XmlReader, string>, SourceAccessor<XmlWriter, string>> factorWriter,
            AdapterOperand adapterOperand,
            IDictionary<string, NodeAdapter> adapterMapByName,
            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType,
            ParallelOptions transParallelOptions)
        {
            var recommendedMDOP = SuggestionsHelper.RecommendParallelMDOP("Auto");

            // Without given options, the degree of parallelism is the smaller of the
            // recommendation and the file count, and 1 when there are no files; a recommendation
            // of 8 with 3 files gives 3.
            transParallelOptions = transParallelOptions ?? new ParallelOptions()
            {
                MaxDegreeOfParallelism = factorReaders.Length == 0 ? 1 : Math.Min(recommendedMDOP, factorReaders.Length),
            };
            transParallelOptions = SuggestionsHelper.RecommendParallelOptions(transParallelOptions, "Adapter MDOP:{0}");

            // One plain Dictionary reachable from all workers at once through each operand's
            // ClusterStatus.
            var clusterStatus = new Dictionary<string, object>();

            Action<Func<SourceAccessor<XmlReader, string>>> sourceAction = (factorReader) =>
            {
                // Stays empty until both reader and writer exist, so a failure while opening
                // either is reported without a path.
                var source = "";
                try
                {
                    var reader = factorReader();
                    var writer = factorWriter(reader);
                    source = reader.Source;

                    // Only ExpressionMap is taken from adapterOperand; its ClusterStatus and
                    // SourceStatus are replaced by the shared cluster status and a new per-file
                    // dictionary.
                    XmlAdapter.AdapterController(reader, writer, clusterStatus, new Dictionary<string, object>(),
                        adapterOperand.ExpressionMap,
                        adapterMapByName,
                        adapterMapByFunc,
                        adapterMapByType);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Stream issue catched, no further operation performed. this document maybe skipped. {0}", source), ex);
                }
            };

            // Exceptions are caught inside the loop body, so one failing file is logged as a
            // warning and Parallel.ForEach keeps processing the rest instead of ending with an
            // AggregateException.
            Parallel.ForEach(factorReaders, transParallelOptions, (factorReader) =>
            {
                try
                {
                    sourceAction(factorReader);
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Warn("source action failed", ex);
                }
            });
        }

        /// <summary>
        /// Processes a single file. For each node read, the adapter is chosen by exact name first,
        /// then by the first predicate that accepts the name, then by node type. A node that
        /// matches none of these is not written at all. A name entry also receives the matching end
        /// tag, because an EndElement node has the element's name. The XML declaration arrives with
        /// the name "xml".
        /// </summary>
        public static void AdapterController(SourceAccessor<XmlReader, string> reader, SourceAccessor<XmlWriter, string> writer,
            IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus,
            IDictionary<string, string> adapterExpressionMap,
            IDictionary<string, NodeAdapter> adapterMapByName,
            IDictionary<Func<string, bool>, NodeAdapter> adapterMapByFunc,
            IDictionary<XmlNodeType, NodeAdapter> adapterMapByType)
        {
            while (reader.Accessor.Read())
            {
                var name = reader.Accessor.Name;

                // An exact-name entry takes priority even for whitespace or text nodes whose Name
                // happens to match it.
                NodeAdapter adapter = adapterMapByName.ContainsKey(name) ? adapterMapByName[name] : null;

                if (adapter == null)
                {
                    // The default KeyValuePair has a null Key, which marks the case where no
                    // predicate matched. Predicates are tried in the dictionary's enumeration
                    // order.
                    var adapterByFunc = adapterMapByFunc.FirstOrDefault(rel => rel.Key(reader.Accessor.Name));
                    if (adapterByFunc.Key != null)
                        adapter = adapterByFunc.Value;
                }

                // Read never stops on attribute nodes, so an Attribute entry here is only reached
                // through replayed records.
                adapter = adapter ?? (adapterMapByType.ContainsKey(reader.Accessor.NodeType) ? adapterMapByType[reader.Accessor.NodeType] : null);

                if (adapter != null)
                {
                    // A new operator and operand are built for every node. Value is the reader's
                    // value for that node, which is empty for element tags.
                    adapter(new AdapterOperator()
                    {
                        Reader = reader,
                        Writer = writer,
                    }, new AdapterOperand()
                    {
                        RecordElement = new RecordElement()
                        {
                            NodeType = reader.Accessor.NodeType,
                            Name = reader.Accessor.Name,
                            Value = reader.Accessor.Value,
                        },
                        ExpressionMap = adapterExpressionMap,
                        ClusterStatus = clusterStatus,
                        SourceStatus = sourceStatus,
                    });
                }
            }
        }

        /// <summary>
        /// Appends the reader's current node to records. An element becomes an Element record, one
        /// Attribute record per attribute, a Text record when the element is not empty, and an
        /// EndElement marker that carries IsEmptyElement. For example, &lt;a x="1"&gt;t&lt;/a&gt;
        /// gives Element a, Attribute x=1, Text t, then EndElement. Any other node becomes a single
        /// record.
        /// </summary>
        public static void RecordElementMacro(this XmlReader reader, IList<RecordElement> records)
        {
            // The list can be shared through the source status, so it is locked for the whole
            // append.
            lock (records)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var isEmptyElement = reader.IsEmptyElement;

                    records.Add(new RecordElement()
                    {
                        NodeType = XmlNodeType.Element,
                        Name = reader.Name,
                        Value = reader.Value,
                    });

                    for (int index = 0, count = reader.AttributeCount; index < count; index++)
                    {
                        // After this loop the reader sits on the last attribute; the element's
                        // name and emptiness were read before moving.
                        reader.MoveToAttribute(index);
                        records.Add(new RecordElement()
                        {
                            NodeType = XmlNodeType.Attribute,
                            Name = reader.Name,
                            Value = reader.Value,
                        });
                    }

                    if (!isEmptyElement)
                    {
                        // MoveToContent brings the reader from the attribute back to its element,
                        // and Read then advances to the first child, whose value, whatever that
                        // node is, becomes the Text record. The reader is left on that child.
                        reader.MoveToContent();
                        reader.Read();
                        records.Add(new RecordElement()
                        {
                            NodeType = XmlNodeType.Text,
                            Value = reader.Value,
                        });
                    }

                    records.Add(new RecordElement()
                    {
                        NodeType = XmlNodeType.EndElement,
                        IsEmptyElement = isEmptyElement,
                        Name = "",
                        Value = "",
                    });
                }
                else
                {
                    records.Add(new RecordElement()
                    {
                        NodeType = reader.NodeType,
                        Name = reader.Name,
                        Value = reader.Value,
                    });
                }
            }
        }
        /// <summary>
        /// Replays records in order. Each record goes to the adapter registered for its node type,
        /// with a cloned operand that carries the record, and writing goes through the live writer.
        /// A node type missing from the map throws a KeyNotFoundException. The default EndElement
        /// adapter always writes a full end tag, whatever the marker's IsEmptyElement flag is.
        /// </summary>
        public static void PlayElementMacro(AdapterOperator @operator, AdapterOperand operand, IDictionary<XmlNodeType, NodeAdapter> adapterMapByType, RecordElement[] records)
        {
            foreach (var record in records)
            {
                var ao = operand.Clone();
                ao.RecordElement = record;
                adapterMapByType[record.NodeType](@operator, ao);
            }
        }

        public static readonly NodeAdapter OverwriteRecordElement2SourceStatusAdapter = new NodeAdapter((@operator, operand) =>
        {
            if (operand.RecordElement.NodeType == XmlNodeType.Element)
            {
                {
                    var records = new List<RecordElement>();
                    XmlAdapter.RecordElementMacro(@operator.Reader.Accessor, records);

                    var recordElementFound = (records).Where(r => r.NodeType == XmlNodeType.Element).FirstOrDefault();
                    if (recordElementFound == null)
                        recordElementFound = new RecordElement()
                        {
                            Name = "NO_ELEMENT",
                            Value = "",
                        };
                    var recordElementName = recordElementFound;
                    var recordTextFound = (records).Where(r => r.NodeType == XmlNodeType.Text).FirstOrDefault();
                    if (recordTextFound == null)
                        recordTextFound = new RecordElement()
                        {
                            Name = "",
                            Value = "NO_VALUE",
                        };
                    var recordElementText = recordTextFound;

                    // The default Element adapter copies attributes from the live reader, which no
                    // longer sits on the recorded element, so it is swapped for
                    // StartElementAdapter; the attributes come from the Attribute records instead.
                    var newAdapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
                    {
                        switch (item.Key)
                        {
                            case XmlNodeType.Element:
                                return StartElementAdapter;
                            default:
                                return item.Value;
                        }
                    });

                    XmlAdapter.PlayElementMacro(@operator, operand, newAdapterMapByType, new Func<RecordElement[]>(() =>
                    {
                        lock (records)
                        {
                            return records.ToArray();
                        }
                    }).Invoke());

                    // for integration with SourceStatus
                    lock (operand.SourceStatus)
                        operand.SourceStatus["@OverwriteRecordElement2SourceStatusAdapter@" + recordElementName.Name] = recordElementText.Value;
                }
            }
        });
        /// <summary>
        /// Takes two cached arguments: a format string and a source status key. It writes the
        /// element with its original attributes and the formatted status value as text, then
        /// consumes the rest of the original element. For example, format "X{0}" with status value
        /// "h1" writes text "Xh1". A missing status key throws a KeyNotFoundException, and fewer
        /// than two arguments throw an IndexOutOfRangeException.
        /// </summary>
        public static readonly NodeAdapter ReplaceElementTextWithStatusAdapter = new NodeAdapter((@operator, operand) =>
        {
            var adapterArguments = XmlAdapter.GetAdapterArguments(operand, "@ReplaceElementTextWithStatusAdapter_Args");
            var expression = adapterArguments[0];
            var statusName = adapterArguments[1];

            var ao = operand.Clone();
            ao.RecordElement = new RecordElement()
            {
                Name = operand.RecordElement.Name,
                Value = string.Format(expression, operand.SourceStatus[statusName]),
            };
            // Runs while the reader is still on the source start tag, which WriteElement needs for
            // copying attributes.
            XmlAdapter.WriteElementAndTextAdapter(@operator, ao);

            var ao2 = operand.Clone();
            // Starting from the start tag, the scope skip consumes the old text and stops on the
            // end tag, so neither reaches the controller's dispatch.
            XmlAdapter.SkipElementAndInnerAdapter(@operator, ao2);
        });
        /// <summary>
        /// Same as the status variant, but the text is the second word of the element's expression,
        /// used as written. It is parsed on every call and not cached.
        /// </summary>
        public static readonly NodeAdapter ReplaceElementTextAdapter = new NodeAdapter((@operator, operand) =>
        {
            var curElementName = operand.RecordElement.Name;

            var ao = operand.Clone();
            ao.RecordElement = new RecordElement()
            {
                Name = operand.RecordElement.Name,
                Value = operand.ExpressionMap[curElementName].Split()[1],
            };
            XmlAdapter.WriteElementAndTextAdapter(@operator, ao);

            var ao2 = operand.Clone();
            XmlAdapter.SkipElementAndInnerAdapter(@operator, ao2);
        });

        /// <summary>
        /// WriteString escapes markup characters, so the value appears as literal text.
        /// </summary>
        public static readonly NodeAdapter WriteElementAndTextAdapter = new NodeAdapter((@operator, operand) =>
        {
            XmlAdapter.WriteElement(@operator, operand.RecordElement, (w, v) =>
            {
                w.Accessor.WriteString(v);
            });
        });
        /// <summary>
        /// WriteRaw writes the value unescaped as child markup; the writer does not check that it
        /// is well-formed.
        /// </summary>
        public static readonly NodeAdapter WriteElementAndXmlAdapter = new NodeAdapter((@operator, operand) =>
        {
            XmlAdapter.WriteElement(@operator, operand.RecordElement, (w, v) =>
            {
                w.Accessor.WriteRaw(v);
            });
        });
        /// <summary>
        /// Skip moves the reader past the whole element onto the next node, and the controller's
        /// following Read moves again, so the node right after the element, such as the whitespace
        /// after it, is never dispatched.
        /// </summary>
        public static readonly NodeAdapter SkipElementAndInnerWithoutFormatsAdapter = new NodeAdapter((@operator, operand) =>
        {
            var reader = @operator.Reader.Accessor;

            reader.Skip();
        });
        /// <summary>
        /// Consumes the element through the scope adapter and stops on its closing node, so the
        /// node after it is still dispatched. Whitespace recorded before the element stays pending
        /// and is written before the next tag.
        /// </summary>
        public static readonly NodeAdapter SkipElementAndInnerAdapter = XmlAdapter.FactorElementScopeAdapter(
            new NodeAdapter((optRead, oprRead) =>
            {
                // do nothing
            }),
            new NodeAdapter((optEnd, oprEnd) =>
            {
                // do nothing
            })
        );
        /// <summary>
        /// Renames an element using the first cached argument. On the start tag it writes the new
        /// name without copying attributes, and closes it at once if the source element is empty.
        /// On the end tag it writes a full end tag. It must be registered by name so that both tags
        /// reach it; child nodes go through normal dispatch.
        /// </summary>
        public static readonly NodeAdapter ReplaceElementNameAdapter = new NodeAdapter((@operator, operand) =>
        {
            var adapterArguments = XmlAdapter.GetAdapterArguments(operand, "@ReplaceElementNameAdapter_Args");
            var expression = adapterArguments[0];

            var reader = @operator.Reader.Accessor;
            var writer = @operator.Writer.Accessor;

            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    writer.WriteStartElement(expression);
                    if (reader.IsEmptyElement)
                    {
                        writer.WriteEndElement();
                    }
                    break;
                case XmlNodeType.EndElement:
                    writer.WriteFullEndElement();
                    break;
            }
        });
        /// <summary>
        /// The pass-through type map. Whitespace is not written when read but kept in the source
        /// status, and element and end-tag adapters flush it before writing, so whitespace around a
        /// skipped element is carried over to the next tag that is written. Comments, CDATA and
        /// other node types without an entry are dropped.
        /// </summary>
        public static readonly IDictionary<XmlNodeType, NodeAdapter> DefaultAdapterMapByType =
            new Dictionary<XmlNodeType, NodeAdapter>()
            {
                { XmlNodeType.Whitespace, new NodeAdapter((@operator, operand) =>
                {
                    // The pending whitespace list lives in the per-file source status under
                    // "@WhitespaceRecord".
                    var whitespaces = operand.SourceStatus;

                    IList<string> whitespaceRecord;
                    lock (operand.SourceStatus)
                    {
                        if (!whitespaces.ContainsKey(@"@WhitespaceRecord"))
                            whitespaces.Add(@"@WhitespaceRecord", new List<string>());
                        whitespaceRecord = (IList<string>)whitespaces[@"@WhitespaceRecord"];
                    }

                    lock (whitespaceRecord)
                    {
                        var whitespaceText = operand.RecordElement.Value;

                        // A run that contains a line break replaces everything pending, while runs
                        // without one accumulate. For example, "\n  " pending followed by "\n    "
                        // leaves only "\n    ".
                        if (whitespaceText.Contains("\n"))
                            whitespaceRecord.Clear();

                        whitespaceRecord.Add(operand.RecordElement.Value);
                    }
                }) },
                { XmlNodeType.Text, new NodeAdapter((@operator, operand) =>
                {
                    @operator.Writer.Accessor.WriteString(operand.RecordElement.Value);
                }) },
                { XmlNodeType.EndElement, new NodeAdapter((@operator, operand) =>
                {
                    XmlAdapter.WriteWhitespaceRecordAdapter(@operator, operand);

                    // WriteFullEndElement always writes a separate closing tag, even when the
                    // element had no content.
                    @operator.Writer.Accessor.WriteFullEndElement();
                }) },
                { XmlNodeType.XmlDeclaration, new NodeAdapter((@operator, operand) =>
                {
                    // Writes the writer's own declaration; the source declaration's attributes are
                    // not copied.
                    @operator.Writer.Accessor.WriteStartDocument();
                }) },
                { XmlNodeType.Element, new NodeAdapter((@operator, operand) =>
                {
                    XmlAdapter.WriteWhitespaceRecordAdapter(@operator, operand);

                    var reader = @operator.Reader.Accessor;
                    var writer = @operator.Writer.Accessor;

                    writer.WriteStartElement(operand.RecordElement.Name);

                    writer.WriteAttributes(reader, false);

                    // An empty source element has no EndElement node to close it, so it is closed
                    // here, and WriteEndElement gives the self-closing form.
                    if(reader.IsEmptyElement)
                        writer.WriteEndElement();

                }) },
                { XmlNodeType.Attribute, new NodeAdapter((@operator, operand) =>
                {
                    @operator.Writer.Accessor.WriteAttributeString(operand.RecordElement.Name, operand.RecordElement.Value);
                }) },
            };
        /// <summary>
        /// Writes all pending whitespace as one string and then empties the list, so each recorded
        /// run is written at most once.
        /// </summary>
        public static NodeAdapter WriteWhitespaceRecordAdapter = new NodeAdapter((@operator, operand) =>
        {
            var configuration = operand.SourceStatus;

            IList<string> whitespaceRecord;
            lock (operand.SourceStatus)
            {
                if (!configuration.ContainsKey(@"@WhitespaceRecord"))
                    configuration.Add(@"@WhitespaceRecord", new List<string>());
                whitespaceRecord = (IList<string>)configuration[@"@WhitespaceRecord"];
            }


            @operator.Writer.Accessor.WriteWhitespace(string.Join("", whitespaceRecord));
            whitespaceRecord.Clear();
        });

        /// <summary>
        /// Writes only the start tag. Attributes and the closing tag come from the Attribute and
        /// EndElement records that follow during replay.
        /// </summary>
        public static readonly NodeAdapter StartElementAdapter = new XmlAdapter.NodeAdapter((@operator, operand) =>
        {
            @operator.Writer.Accessor.WriteStartElement(operand.RecordElement.Name);
        });

        /// <summary>
        /// Sample scenarios that run the adapters on files in the test-case folder next to the
        /// assembly and write results to output folders there.
        /// </summary>
        public static class XmlAdapterUnitTest1
        {
            /// <summary>
            /// Joining the assembly file path with "..\\" steps up from the file name to its
            /// folder. The backslash separators tie these paths to Windows.
            /// </summary>
            static string GetCasePath()
            {
                var excutingPath = Assembly.GetExecutingAssembly().Location;
                return Path.Combine(Path.Combine(excutingPath, "..\\"), @"SOLDERA.API.TORLENO\XSFxmlModification\XmlAdapterTestCases");
            }
            public static void CreateNewFolder(string path)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }

            /// <summary>
            /// Uses only the default type map, with empty name and predicate maps, so the output
            /// repeats every node type that map covers.
            /// </summary>
            public static void TestOutputAsInput_b1osacovn18_00163E7E060E()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                var src = Path.Combine(casePath, @"inputFolder\samplehost01-001122334455.xml");
                var reader = new SourceAccessor<XmlReader, string>(XmlReader.Create(src), src);
                var dst = Path.Combine(casePath, @"outputFolder\TestOutputAsInput_samplehost01_001122334455.xml");
                var writer = new SourceAccessor<XmlWriter, string>(XmlWriter.Create(dst), dst);

                using (reader.Accessor)
                using (writer.Accessor)
                    XmlAdapter.AdapterController(reader, writer, new Dictionary<string, object>(), new Dictionary<string, object>(),
                        new Dictionary<string, string>(),
                        new Dictionary<string, NodeAdapter>(),
                        new Dictionary<Func<string, bool>, NodeAdapter>(),
                        XmlAdapter.DefaultAdapterMapByType);
            }

            /// <summary>
            /// Same pass-through run on the end-element sample input.
            /// </summary>
            public static void TestOutputAsInput_EndElement()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                var src = Path.Combine(casePath, @"inputFolder_EndElement\samplehost01-001122334455.xml");
                var reader = new SourceAccessor<XmlReader, string>(XmlReader.Create(src), src);
                var dst = Path.Combine(casePath, @"outputFolder\TestOutputAsInput_EndElement.xml");
                var writer = new SourceAccessor<XmlWriter, string>(XmlWriter.Create(dst), dst);

                using (reader.Accessor)
                using (writer.Accessor)
                    XmlAdapter.AdapterController(reader, writer, new Dictionary<string, object>(), new Dictionary<string, object>(),
                        new Dictionary<string, string>(),
                        new Dictionary<string, NodeAdapter>(),
                        new Dictionary<Func<string, bool>, NodeAdapter>(),
                        XmlAdapter.DefaultAdapterMapByType);
            }

            /// <summary>
            /// Same pass-through run on the escapes sample input, with reader and writer created
            /// from the default settings factories.
            /// </summary>
            public static void TestOutputAsInput_Escapes()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                var src = Path.Combine(casePath, @"inputFolder_Escapes\samplehost01-001122334455.xml");
                var reader = new SourceAccessor<XmlReader, string>(XmlReader.Create(src, XmlAdapter.FactorXmlReaderSettings()), src);
                var dst = Path.Combine(casePath, @"outputFolder\TestOutputAsInput_Escapes.xml");
                var writer = new SourceAccessor<XmlWriter, string>(XmlWriter.Create(dst, XmlAdapter.FactorXmlWriterSettings()), dst);

                using (reader.Accessor)
                using (writer.Accessor)
                    XmlAdapter.AdapterController(reader, writer, new Dictionary<string, object>(), new Dictionary<string, object>(),
                        new Dictionary<string, string>(),
                        new Dictionary<string, NodeAdapter>(),
                        new Dictionary<Func<string, bool>, NodeAdapter>(),
                        XmlAdapter.DefaultAdapterMapByType);
            }

            public static void TestBaselineConfigs_Controller()
            {
                var casePath = GetCasePath();

                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                var src = Path.Combine(casePath, @"inputFolder\samplehost01-001122334455.xml");
                var reader = new SourceAccessor<XmlReader, string>(XmlReader.Create(src), src);
                var dst = Path.Combine(casePath, @"outputFolder\TestBaselineConfigs_Controller.xml");
                var writer = new SourceAccessor<XmlWriter, string>(XmlWriter.Create(dst), dst);

                using (reader.Accessor)
                using (writer.Accessor)
                    XmlAdapter.AdapterController(reader, writer, new Dictionary<string, object>(), new Dictionary<string, object>(),
                        new Dictionary<string, string>()
                        {
                            {@"hardwaredata",              @"ReplaceElementNameAdapter HWD"},
                            {@"hwAssetTag",                @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwIPHostName",              @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"processedscanfile",         @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwLocalMachineID",          @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwNICDNSName",              @"ReplaceElementTextWithStatusAdapter ACME000{0}.ACMEDOMAIN.COM @hostID"},
                        },
                        new Dictionary<string, NodeAdapter>()
                        {
                            {@"xml",                       TestDocumentAdapter},
                            {@"filedata",                  XmlAdapter.SkipElementAndInnerAdapter},
                            {@"storedfiles",               XmlAdapter.SkipElementAndInnerAdapter},
                            {@"applicationdata",           TestReplaceApplicationdataAdapter},
                            {@"users",                     XmlAdapter.SkipElementAndInnerAdapter},
                            {@"used",                      TestReplaceVersionidAdapter},
                            {@"hwUserData",                XmlAdapter.SkipElementAndInnerAdapter},
                            {@"cfgStoredFiles",            XmlAdapter.SkipElementAndInnerAdapter},
                            {@"hardwaredata",              XmlAdapter.ReplaceElementNameAdapter},
                            {@"hwAssetTag",                XmlAdapter.ReplaceElementTextWithStatusAdapter},
                            {@"hwIPHostName",              XmlAdapter.ReplaceElementTextWithStatusAdapter},
                            {@"hwNICDNSName",              XmlAdapter.ReplaceElementTextWithStatusAdapter},
                            {@"processedscanfile",         XmlAdapter.ReplaceElementTextWithStatusAdapter},
                            {@"hwLocalMachineID",          XmlAdapter.ReplaceElementTextWithStatusAdapter},
                        },
                        Test_AdapterMapByFunc,
                        Test_AdapterMapByType);
            }

            /// <summary>
            /// Same run as the controller scenario, but the name map is derived from the expression
            /// strings through FactorAdapterMap.
            /// </summary>
            public static void TestBaselineConfigs_Expression()
            {
                var casePath = GetCasePath();
                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var src = Path.Combine(casePath, @"inputFolder\samplehost01-001122334455.xml");
                var reader = new SourceAccessor<XmlReader, string>(XmlReader.Create(src), src);
                var dst = Path.Combine(casePath, @"outputFolder\TestBaselineConfigs_Expression.xml");
                var writer = new SourceAccessor<XmlWriter, string>(XmlWriter.Create(dst), dst);

                // action
                using (reader.Accessor)
                using (writer.Accessor)
                    XmlAdapter.AdapterController(reader, writer, new Dictionary<string, object>(), new Dictionary<string, object>(),
                    expressionMap,
                    adapterMapByName,
                        Test_AdapterMapByFunc,
                        Test_AdapterMapByType);

            }

            /// <summary>
            /// Maps an element name to an expression: the first word names an adapter in the name
            /// map, and any further words are its arguments.
            /// </summary>
            public static readonly IDictionary<string, string> Test_AdapterExpressionMap = new Dictionary<string, string>()
                        {
                            {@"xml",                       @"TestDocumentAdapter"},
                            {@"filedata",                  @"SkipElementAndInnerAdapter"},
                            {@"storedfiles",               @"SkipElementAndInnerAdapter"},
                            {@"applicationdata",           @"TestReplaceApplicationdataAdapter"},
                            {@"users",                     @"SkipElementAndInnerAdapter"},
                            {@"used",                      @"TestReplaceVersionidAdapter"},
                            {@"hwUserData",                @"SkipElementAndInnerAdapter"},
                            {@"cfgStoredFiles",            @"SkipElementAndInnerAdapter"},
                            {@"hardwaredata",              @"ReplaceElementNameAdapter HWD"},
                            {@"hwAssetTag",                @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwIPHostName",              @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwNICDNSName",              @"ReplaceElementTextWithStatusAdapter ACME000{0}.ACMEDOMAIN.COM @hostID"},
                            {@"processedscanfile",         @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                            {@"hwLocalMachineID",          @"ReplaceElementTextWithStatusAdapter ACME000{0} @hostID"},
                        };
            /// <summary>
            /// Skips any element whose name starts with the given prefix, but only when no
            /// exact-name entry matched first.
            /// </summary>
            internal static IDictionary<Func<string, bool>, NodeAdapter> Test_AdapterMapByFunc =
                new Dictionary<Func<string, bool>, NodeAdapter>()
                {
                    {new Func<string, bool>((name) => name.StartsWith("hwAssetUserField")), XmlAdapter.SkipElementAndInnerAdapter},
                };
            /// <summary>
            /// The default type map except for Text, which replaces one fixed substring in every
            /// text value before writing it.
            /// </summary>
            internal static IDictionary<XmlNodeType, NodeAdapter> Test_AdapterMapByType =
                XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
                {
                    switch (item.Key)
                    {
                        case XmlNodeType.Text:
                            return new NodeAdapter((@operator, operand) =>
                            {
                                @operator.Writer.Accessor.WriteString(operand.RecordElement.Value.Replace("dalradex", "TEST_ACME"));
                            });
                        default:
                            return item.Value;
                    }
                });

            internal static readonly NodeAdapter TestDocumentAdapter = new NodeAdapter(
                (@operator, operand) =>
                {
                    operand.SourceStatus["@hostID"] = @operator.Reader.Source;
                    XmlAdapter.DefaultAdapterMapByType[XmlNodeType.XmlDeclaration](@operator, operand);
                });
            /// <summary>
            /// Writes the element with its source attributes and fixed raw child markup in place of
            /// the original content, then consumes that content.
            /// </summary>
            internal static readonly NodeAdapter TestReplaceApplicationdataAdapter = new NodeAdapter(
                (@operator, operand) =>
                {
                    var ao = operand.Clone();
                    ao.RecordElement = new RecordElement()
                    {
                        Name = operand.RecordElement.Name,
                        Value = "<application p1='' />",
                    };
                    XmlAdapter.WriteElementAndXmlAdapter(@operator, ao);

                    var ao2 = operand.Clone();
                    XmlAdapter.SkipElementAndInnerAdapter(@operator, ao2);
                });
            /// <summary>
            /// Buffers the whole element, rewrites every versionid attribute to the fixed value,
            /// and then replays it. The records list is kept in the per-file source status, so
            /// each file has its own list.
            /// </summary>
            internal static readonly NodeAdapter TestReplaceVersionidAdapter = new Func<NodeAdapter>(() =>
            {
                // Creates the list on first use under the status lock, so callers sharing a status
                // always get the same list.
                Func<AdapterOperand, List<RecordElement>> getRecords = (opr) =>
                {
                    lock (opr.SourceStatus)
                    {
                        if (!opr.SourceStatus.ContainsKey(@"@TestReplaceVersionidAdapter_Records"))
                            opr.SourceStatus.Add(@"@TestReplaceVersionidAdapter_Records", new List<RecordElement>());
                        return (List<RecordElement>)opr.SourceStatus[@"@TestReplaceVersionidAdapter_Records"];
                    }
                };

                // Built once when the field is initialized and shared by every file; Element is
                // swapped for StartElementAdapter for the same reason as in the overwrite adapter.
                var adapterMapByType = XmlAdapter.DefaultAdapterMapByType.ToDictionary(item => item.Key, item =>
                {
                    switch (item.Key)
                    {
                        case XmlNodeType.Element:
                            return XmlAdapter.StartElementAdapter;
                        default:
                            return item.Value;
                    }
                });

                // readAdapter records every node in the scope, including its start and closing
                // tags; endAdapter rewrites the recorded attributes and replays the full list.
                return FactorElementScopeAdapter(
                        new NodeAdapter((optRead, oprRead) =>
                        {
                            RecordElementMacro(optRead.Reader.Accessor, getRecords(oprRead));
                        }),
                        new NodeAdapter((optEnd, oprEnd) =>
                        {
                            var records = getRecords(oprEnd);
                            lock (records)
                            {
                                // Only Attribute records named versionid are changed, and their
                                // values are replaced with one fixed value; all other records are
                                // replayed unchanged.
                                foreach (var item in records.Where(r => r.NodeType == XmlNodeType.Attribute && r.Name == @"versionid"))
                                {
                                    item.Value = @"ReleaseID";
                                }
                            }

                            PlayElementMacro(optEnd, oprEnd, adapterMapByType, new Func<RecordElement[]>(() =>
                            {
                                lock (records)
                                {
                                    return records.ToArray();
                                }
                            }).Invoke());
                            // clean
                            records.Clear();
                        })
                    );
            }).Invoke();

            /// <summary>
            /// Static fields initialize in the order written, so the expression map and the
            /// adapters listed here must be declared above this field; otherwise FactorAdapterMap
            /// would store nulls. Every first word in the expression map must appear here, or the
            /// type fails to initialize.
            /// </summary>
            public static readonly IDictionary<string, NodeAdapter> TestBaselineConfigs_AdapterMapByName =
                XmlAdapter.FactorAdapterMap(Test_AdapterExpressionMap, new Dictionary<string, NodeAdapter>()
                {
                    {@"TestDocumentAdapter",                TestDocumentAdapter},
                    {@"ReplaceElementNameAdapter",          XmlAdapter.ReplaceElementNameAdapter},
                    {@"SkipElementAndInnerAdapter",         XmlAdapter.SkipElementAndInnerAdapter},
                    {@"TestReplaceVersionidAdapter",        TestReplaceVersionidAdapter},
                    {@"TestReplaceApplicationdataAdapter",  TestReplaceApplicationdataAdapter},
                    {@"ReplaceElementTextAdapter",          XmlAdapter.ReplaceElementTextAdapter},
                    {@"ReplaceElementTextWithStatusAdapter", XmlAdapter.ReplaceElementTextWithStatusAdapter},
                });

            /// <summary>
            /// Runs Xml2Xml over a folder. The operand's SourceStatus is not used, because the
            /// parallel controller gives each file its own; only ExpressionMap reaches the
            /// adapters.
            /// </summary>
            public static void Test_MultiInputMultiOutput_BaselineConfigs()
            {
                var casePath = GetCasePath();
                CreateNewFolder(Path.Combine(casePath, @"outputFolder"));

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var input = Path.Combine(casePath, @"inputFolder_xml");
                var output = Path.Combine(casePath, @"outputFolder");

                var adapterOperand = new AdapterOperand()
                {
                    SourceStatus = new Dictionary<string, object>(),
                    ExpressionMap = expressionMap,
                };
                XmlAdapter.Xml2Xml(input, null, output, null, null,
                    adapterOperand, adapterMapByName,
                    Test_AdapterMapByFunc,
                    Test_AdapterMapByType);
            }
            /// <summary>
            /// Same configuration through XSF2XSF, reading .xsf inputs and writing to a separate
            /// output folder.
            /// </summary>
            public static void Test_MultiInputMultiOutput_BaselineConfigs_XSF()
            {
                var casePath = GetCasePath();
                CreateNewFolder(Path.Combine(casePath, @"outputFolder_xsf"));

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var input = Path.Combine(casePath, @"inputFolder_xsf");
                var output = Path.Combine(casePath, @"outputFolder_xsf");

                var adapterOperand = new AdapterOperand()
                {
                    SourceStatus = new Dictionary<string, object>(),
                    ExpressionMap = expressionMap,
                };
                XmlAdapter.XSF2XSF(input, null, output, null, null,
                    adapterOperand, adapterMapByName,
                    Test_AdapterMapByFunc,
                    Test_AdapterMapByType);
            }

            /// <summary>
            /// Runs the versionid scenario over its own input folder and writes to the shared
            /// output folder.
            /// </summary>
            public static void Test_MultiInputMultiOutput_ReplaceVersionidAdapter()
            {
                var casePath = GetCasePath();

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var input = Path.Combine(casePath, @"inputFolder_xml_ReplaceVersionidAdapter");
                var output = Path.Combine(casePath, @"outputFolder");

                var adapterOperand = new AdapterOperand()
                {
                    SourceStatus = new Dictionary<string, object>(),
                    ExpressionMap = expressionMap,
                };
                XmlAdapter.Xml2Xml(input, null, output, null, null,
                    adapterOperand, adapterMapByName,
                    Test_AdapterMapByFunc,
                    Test_AdapterMapByType);
            }


            /// <summary>
            /// Reads .xsf inputs from a sibling test-case folder and writes them to XSF_OUT.
            /// </summary>
            public static void Test_MultiInputMultiOutput_BaselineConfigs_XSF_100XSF1G()
            {
                var casePath = GetCasePath();
                CreateNewFolder(Path.Combine(casePath, @"XSF_OUT"));

                var potentialXSFXML2TableCSVPath = Path.Combine(casePath, @"..\XSFxml2TableCSV\XmlTetrisTestCases");

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var input = Path.Combine(potentialXSFXML2TableCSVPath, @"XSF_IN");
                var output = Path.Combine(casePath, @"XSF_OUT");

                var adapterOperand = new AdapterOperand()
                {
                    SourceStatus = new Dictionary<string, object>(),
                    ExpressionMap = expressionMap,
                };
                XmlAdapter.XSF2XSF(input, null, output, null, null,
                    adapterOperand, adapterMapByName,
                    Test_AdapterMapByFunc,
                    Test_AdapterMapByType);
            }
            /// <summary>
            /// No inputFetchSize is passed, so every .xsf file in the input folder is processed.
            /// </summary>
            public static void Test_MultiInputMultiOutput_FetchSizeHasValue()
            {
                var casePath = GetCasePath();

                IDictionary<string, string> expressionMap = Test_AdapterExpressionMap;
                IDictionary<string, XmlAdapter.NodeAdapter> adapterMapByName = TestBaselineConfigs_AdapterMapByName;

                var input = Path.Combine(casePath, @"inputFolder_NullReferenceException_01");
                var output = Path.Combine(casePath, @"outputFolder_NullReferenceException_01");

                var adapterOperand = new AdapterOperand()
                {
                    SourceStatus = new Dictionary<string, object>(),
                    ExpressionMap = expressionMap,
                };
                XmlAdapter.XSF2XSF(input, null, output, null, null,
                    adapterOperand, adapterMapByName,
                    Test_AdapterMapByFunc,
                    Test_AdapterMapByType);
            }
        }
    }
}
