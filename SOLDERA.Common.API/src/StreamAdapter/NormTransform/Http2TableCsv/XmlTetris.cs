/*
 * Turns XML fetched over HTTP, or read from local .xml files, into CSV output through
 * CrossDataflow.CompileCSV. Connection settings come from a dynamic object built from the
 * connection string. FactorWebClient builds an authenticated WebClient. FactorRESTfulDispatchers
 * turns that client into two delegates: one that lists source URIs from a computer-list endpoint,
 * and one that opens a URI as an XML stream wrapped in an atom flow reader. RESTful2CSV wires
 * these delegates into the CSV pipeline.
 */
using SOLDERA.Common.API.StreamAdapter.AbstractCollider;
using SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom;
using static SOLDERA.Common.API.StreamAdapter.AbstractCollider.CrossFireTetris;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform.Http2TableCsv
{
    public static class XmlTetris
    {
        /// <summary>
        /// Uses a built-in factory that copies UserName and Password into NetworkCredential, unless
        /// the connection's FactorWebClient property names a runtime factory to use instead.
        /// </summary>
        public static WebClient FactorWebClient(dynamic connection)
        {
            Func<dynamic, WebClient> factorWebClient = (dynamic connectionInner) =>
            {
                WebClient wc = new WebClient();
                wc.Credentials = new NetworkCredential
                {
                    UserName = connectionInner.UserName,
                    Password = connectionInner.Password
                };
                return wc;
            };
            string innerRuntimeURL = (string)connection.FactorWebClient;
            // The runtime lookup runs before the emptiness check, so it is called even when no
            // factory is named; its result is then ignored.
            var factorWebClientInner = ScriptConfig.GetRuntimeObj<Func<dynamic, WebClient>>(innerRuntimeURL);
            Func<dynamic, WebClient> factorWebClientComposite = string.IsNullOrEmpty(innerRuntimeURL) ? factorWebClient : factorWebClientInner;
            return factorWebClientComposite(connection);
        }

        public static void FactorRESTfulDispatchers(string connString,
             Action<object> initConnection,
             out Func<string[]> factorRESTfulURIs, out Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>> factorRESTfulReader)
        {
            object connection = ConnectionHelper.GetConnection(connString, initConnection);
            string apiPathComputers = (string)((dynamic)connection).ApiPathComputers;
            Func<XmlReader, string, string[]> getComputerIdList = ScriptConfig.GetRuntimeObj<Func<XmlReader, string, string[]>>((string)((dynamic)connection).GetComputerIdList);

            // Each call creates a new WebClient and opens its stream at once. The caller must
            // dispose the returned array (client, stream) and also the XmlReader in Item2, which
            // is not in that array.
            Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>> factorFlowReader = src =>
            {
                WebClient wc = XmlTetris.FactorWebClient(connection);
                Func<System.IO.Stream> openReadProxy = ConnectionHelper.GetInvokeProxy(connection, () =>
                {
                    // Only IOException and WebException are rewrapped, with the source URI stored
                    // under "IAtomFlowReader.Root" in Data so a failure can be traced to its URI;
                    // other exceptions propagate unchanged.
                    try
                    {
                        return wc.OpenRead(src);
                    }
                    catch (System.IO.IOException ex)
                    {
                        throw new System.Exception("OpenRead for stream", ex)
                        {
                            Data = {
                                { "IAtomFlowReader.Root" , src}
                            }
                        };
                    }
                    catch (WebException ex)
                    {
                        throw new System.Exception("OpenRead for stream", ex)
                        {
                            Data = {
                                { "IAtomFlowReader.Root" , src}
                            }
                        };
                    }
                });
                System.IO.Stream stream = openReadProxy();
                XmlReader reader = XmlReader.Create(stream);
                IAtomFlowReader atomFlowReader = ConnectionHelper.FactorFlowReader(
                    connection,
                    reader, src);
                return Tuple.Create(atomFlowReader, reader, new IDisposable[] { wc, stream });
            };

            factorRESTfulURIs = () =>
            {
                string uri = (string)((dynamic)connection).Uri;
                // Builds the listing URL without doubled or missing slashes: for example, Uri "
                // root/ " and ApiPathComputers "/computers" give "root/computers".
                string httpRoot = uri.Trim().TrimEnd('/');
                string computerIdList = httpRoot + "/" + apiPathComputers.TrimStart('/');
                var reader = factorFlowReader(computerIdList);
                var xmlReader = reader.Item2;
                try
                {
                    // The script-supplied parser reads the listing XML and returns the source URIs
                    // that are fetched later.
                    string[] uris = getComputerIdList(xmlReader, computerIdList);
                    // The client and stream are disposed here, after the list has been parsed,
                    // while the finally block disposes only the XML reader.
                    foreach (var disposeResoruce in reader.Item3)
                    {
                        if (disposeResoruce != null) { disposeResoruce.Dispose(); }
                    }
                    return uris;
                }
                finally
                {
                    if (xmlReader != null) { xmlReader.Dispose(); }
                }
            };
            factorRESTfulReader = factorFlowReader;
        }

        public static void RESTful2CSV(string connString, string[] inputFiles, string outputFolder,
                Func<AbstractCollider.TableClusterConfig> factorConfig,
                AbstractCollider.PuzzleConfig puzzleConfig,
                int outGoingRowCountInBatch = 1000,
                int outGoingRowTiggerByShapeSize = 10000,
                int outGoingFileCountInBatch = 20,
                ParallelOptions inputParallelOptions = null,
                ParallelOptions outputParallelOptions = null,
                int? inputFetchSize = null,
                Func<FactorWriteHandeler, FactorWriteHandeler> getWriteHandler = null)
        {
            // This same init action is passed to every GetConnection call, so all of them apply
            // the same parallel options.
            Action<object> initConnection = ConnectionHelper.FactorInitConnection(inputParallelOptions, outputParallelOptions);
            dynamic connection = ConnectionHelper.GetConnection(connString, initConnection);
            dynamic localIOUri = ConnectionHelper.AsLocalIOUri(connection.Uri);

            Func<string[]> RESTfulURIsList;

            Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>> factorRESTfulReader;

            FactorRESTfulDispatchers(connString, initConnection, out RESTfulURIsList, out factorRESTfulReader);

            // CompileCSV takes only the atom reader and the disposables, so the XmlReader is
            // dropped from the tuple.
            Func<string, Tuple<IAtomFlowReader, IDisposable[]>> factorRESTfulReaderInner = uri =>
            {
                var readerInner = factorRESTfulReader(uri);
                return Tuple.Create(readerInner.Item1, readerInner.Item3);
            };

            // When the connection Uri resolves to a local path, the listing is replaced: explicit
            // inputFiles win; otherwise all *.xml files in that folder's top level are used. The
            // reader factory stays unchanged.
            if (!string.IsNullOrEmpty(localIOUri))
            {
                RESTfulURIsList =
                    () =>
                    {
                        return inputFiles == null ? System.IO.Directory.GetFiles(localIOUri, "*.xml") : inputFiles;
                    };
            }

            // A caller-supplied write handler takes precedence. Otherwise the "GetWriteHandler"
            // script is resolved from a freshly obtained connection.
            CrossDataflow.CompileCSV(
                RESTfulURIsList,
                outputFolder,
                factorConfig,
                puzzleConfig,
                outGoingRowCountInBatch,
                outGoingRowTiggerByShapeSize,
                outGoingFileCountInBatch,
                inputParallelOptions,
                outputParallelOptions,
                inputFetchSize,
                factorRESTfulReaderInner,
                getWriteHandler == null ? ConnectionHelper.GetScriptHandler<FactorWriteHandeler>(ConnectionHelper.GetConnection(connString, initConnection), "GetWriteHandler") : getWriteHandler);
        }
    }
}
