/*
 * Builds web clients and XML readers that pull data from a REST endpoint or from local XML files,
 * and passes them to a dataflow that writes CSV output. FactorWebClient makes a credentialed
 * WebClient, either with a built-in lambda or with a factory script named on the connection.
 * FactorRESTfulDispatchers turns that client into two delegates: one opens a flow reader for a
 * single URI, and the other fetches the list of URIs from the computers path. RESTful2CSV wires
 * these delegates together, swaps the list for local file names when the connection's Uri maps to
 * a local path, and hands everything to CrossDataflow.CompileCSV.
 */
using System;
using System.Threading.Tasks;
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.ColliderTransform;
using System.Xml;
using System.IO;
using System.Net;
using System.Dynamic;
using IAtomFlowReader = SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.IAtomFlowReader;

namespace SOLDERA.API.TORLENO.CASPERxml2TableCSV
{
    public static class XmlTetris
    {
        public static WebClient FactorWebClient(dynamic connection)
        {
            // The built-in factory returns a plain WebClient whose credentials are the
            // connection's UserName and Password.
            Func<dynamic, WebClient> factorWebClient = (connectionInner) =>
                {
                    var wc = new WebClient();
                    var n = new NetworkCredential
                    {
                        UserName = connectionInner.UserName,
                        Password = connectionInner.Password
                    };
                    wc.Credentials = n;
                    return wc;
                };

            string sWebClient = (string)connection.FactorWebClient;

            var lambdaWebClient = ScriptConfig.GetRuntimeObj<Func<dynamic, WebClient>>(sWebClient);

            // An empty or missing FactorWebClient setting selects the built-in lambda; otherwise
            // the script-provided factory is used. Either one is called with the same connection.
            var invokeWebClient = string.IsNullOrEmpty(sWebClient) ? factorWebClient : lambdaWebClient;

            return invokeWebClient(connection);
        }

        public static void FactorRESTfulDispatchers(string connString, Action<dynamic> initConnection, out Func<string[]> factorRESTfulURIs, out Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>> factorRESTfulReader)
        {
            // Both output delegates capture this connection. Uri is read on every call of
            // factorRESTfulURIs, while ApiPathComputers and the id-list script are read only once,
            // here.
            dynamic connection = ConnectionHelper.GetConnection(connString, initConnection);

            string apiPathComputers = (string)connection.ApiPathComputers;

            var getComputerIdList = ScriptConfig.GetRuntimeObj<Func<XmlReader, string, string[]>>((string)connection.GetComputerIdList);

            // Each call opens a new WebClient and stream for src. The client and stream go back in
            // Item3, and the caller must dispose them along with the XmlReader in Item2.
            var factorFlowReader = new Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>>(src =>
            {
                var wc = FactorWebClient((object)connection);

                var streamFunc = ConnectionHelper.GetInvokeProxy<Stream>((object)connection, () =>
                {
                    try
                    {
                        return wc.OpenRead(src);
                    }
                    catch (IOException ioe) { throw new Exception("OpenRead for stream", ioe) { Data = { { "IAtomFlowReader.Root", src } } }; }
                    catch (WebException we) { throw new Exception("OpenRead for stream", we) { Data = { { "IAtomFlowReader.Root", src } } }; }
                });

                var stream = streamFunc();

                var reader = XmlReader.Create(stream);

                var iFlowReader = ConnectionHelper.FactorFlowReader((object)connection, reader, src);

                return new Tuple<IAtomFlowReader, XmlReader, IDisposable[]>(iFlowReader, reader, new IDisposable[]{wc, stream});
            });

            factorRESTfulURIs = () =>
            {
                string root = (string)connection.Uri;
                // Trimming the slashes on both sides leaves exactly one slash at the join; for
                // example, root "a/" and path "/b" give "a/b".
                root = root.Trim().TrimEnd(new[] { '/' });

                var uri = root + "/" + apiPathComputers.TrimStart(new[] { '/' });

                Tuple<IAtomFlowReader, XmlReader, IDisposable[]> tuple = factorFlowReader(uri);
                var reader = tuple.Item2;
                try
                {
                    // The script reads the list out of the fetched XML, and its result becomes the
                    // source list for the dataflow. The client and stream are disposed after it
                    // returns, and the reader is disposed in finally.
                    var resultingUris = getComputerIdList(reader, uri);
                    foreach (var item in tuple.Item3) if (item != null) item.Dispose();
                    return resultingUris;
                }
                finally
                {
                    if (reader != null) reader.Dispose();
                }
            };

            factorRESTfulReader = factorFlowReader;
        }

        #region extensions 
        public static void RESTful2CSV(string connString, string[] inputFiles, string outputFolder, Func<TableClusterConfig> factorConfig, PuzzleConfig puzzleConfig, int outGoingRowCountInBatch = 1000, int outGoingRowTiggerByShapeSize = 10000, int outGoingFileCountInBatch = 20, ParallelOptions inputParallelOptions = null, ParallelOptions outputParallelOptions = null, int? inputFetchSize = null, Func<Action<string, PuzzleBoxRow[]>, Action<string, PuzzleBoxRow[]>> getWriteHandler = null)
        {
            // All three connection loads from connString in this method use this same init action.
            Action<dynamic> initConnection = ConnectionHelper.FactorInitConnection(inputParallelOptions, outputParallelOptions);

            dynamic connection = ConnectionHelper.GetConnection(connString, initConnection);

            dynamic localIOUri = ConnectionHelper.AsLocalIOUri(connection.Uri);

            Func<string[]> getList;
            Func<string, Tuple<IAtomFlowReader, IDisposable[]>> factorWalkFileReaderTuple;

            {
                Func<string, Tuple<IAtomFlowReader, XmlReader, IDisposable[]>> factorRESTfulReader;
                FactorRESTfulDispatchers(connString, initConnection, out getList, out factorRESTfulReader);

                // Adapts the REST reader to the pair that CompileCSV expects by dropping the
                // XmlReader from the tuple; only the client and stream remain as disposables.
                factorWalkFileReaderTuple = new Func<string, Tuple<IAtomFlowReader, IDisposable[]>>(uri =>
                {
                    var tuple = factorRESTfulReader(uri);
                    return new Tuple<IAtomFlowReader, IDisposable[]>(tuple.Item1, tuple.Item3);
                });

                // When the Uri resolves to a local path, the list is inputFiles if given, or else
                // every *.xml file in that folder. Each entry is still opened through
                // factorWalkFileReaderTuple.
                if (!string.IsNullOrEmpty(localIOUri))
                {
                    getList = () => inputFiles ?? Directory.GetFiles(localIOUri, "*.xml");
                }
            }

            // Without a getWriteHandler argument, the handler comes from the GetWriteHandler
            // script of a freshly loaded connection.
            CrossDataflow.CompileCSV(
                               getList,
                               outputFolder,
                               factorConfig,
                               puzzleConfig,
                               outGoingRowCountInBatch, 
                               outGoingRowTiggerByShapeSize,
                               outGoingFileCountInBatch,
                               inputParallelOptions,
                               outputParallelOptions,
                               inputFetchSize,
                               factorWalkFileReaderTuple,
                               getWriteHandler ?? ConnectionHelper.GetScriptHandler<CrossFireTetris.FactorWriteHandeler>(ConnectionHelper.GetConnection(connString, initConnection), "GetWriteHandler"));
        }
        #endregion extensions 

    }

}
