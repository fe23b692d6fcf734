/*
 * Builds the argument objects for file-based extract and overwrite transforms and runs the stages
 * of the update, move, delete and none flows around them. Each flow has an extract stage that
 * checks the source endpoint, picks the oldest matching input files and either copies them into a
 * work folder or records them for in-place reading. A later stage checks output endpoints, copies
 * results or inputs to the output folder and deletes the processed source files. The static
 * file-list map links the two stages, so both must get the same workPathSourceCopy and run in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLDERA.Common.API.StreamAdapter.StreamTransform.ConfigDTO;
using SOLDERA.Common.API.StreamAdapter.StreamTransform;
using SOLDERA.Common.API.StreamAdapter.APITransform;
using SOLDERA.Common.API.StreamAdapter.ColliderTransform;
using SOLDERA.Common.API.StreamAdapter.NormTransform.FileTransform;
using System.IO;
using torsatra.Common.DTO.Jober.DataSource;
using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.NormTransform
{
    public partial class NormTransProvider
    {
        /// <summary>
        /// Called with a (folder, user, password) tuple; a non-blank reply counts as a failure
        /// message for that endpoint.
        /// </summary>
        private Func<Tuple<string, string, string>, string> registerEndpoint;
        /// <summary>
        /// Supplies config text, used only when the stream args carry no config object.
        /// </summary>
        public Func<string> readPuzzleTransformConfig;
        /// <summary>
        /// Supplies the adapter config text that FactorAdapterTransformArgs reads on every call.
        /// </summary>
        private Func<string> readAdapterTransformConfig;

        public NormTransProvider(Func<Tuple<string, string, string>, string> registerEndpoint, Func<string> readPuzzleTransformConfig, Func<string> readAdapterTransformConfig) {
            this.registerEndpoint = registerEndpoint;
            this.readPuzzleTransformConfig = readPuzzleTransformConfig;
            this.readAdapterTransformConfig = readAdapterTransformConfig;
        }

        /// <summary>
        /// Maps stream args onto extract args; a BatchSize of 0 or less becomes null (no fetch
        /// limit), so 0 gives null and 50 gives 50. A missing exception path becomes the literal
        /// "PathExceptionFileStore" and a missing exception list becomes empty.
        /// </summary>
        public PuzzleTransformArgs FactorPuzzleTransformArgs(APISourceStreamBase args) {
            var argsDTO = new PuzzleTransformArgs {
                InputFolder = args.InFolder,
                OutputFolder = args.OutFolder,
                InputFetchSize = 0 >= args.BatchSize ? default(int?) : args.BatchSize,
                TransformConfig = args.PuzzleTransConfigObject == null ? readPuzzleTransformConfig() : null,
                TransformConfigObject = args.PuzzleTransConfigObject,
                ApiExtensionsDTO = new APIExtensionsDTO {
                    PathInputException = (args.PathExceptionFileStore ?? "PathExceptionFileStore"),
                    CollInputException = args.CollExceptionFileStore ?? new List<string>()
                }, 
            };

            return argsDTO;
        }

        /// <summary>
        /// Same mapping as FactorPuzzleTransformArgs, except the adapter config text is read on
        /// every call and there is no config object.
        /// </summary>
        public AdapterTransformArgs FactorAdapterTransformArgs(APISourceStreamBase args) {
            var argsDTO = new AdapterTransformArgs {
                InputFolder = args.InFolder,
                OutputFolder = args.OutFolder,
                InputFetchSize = 0 >= args.BatchSize ? default(int?) : args.BatchSize,
                TransformConfig = readAdapterTransformConfig(),
                ApiExtensionsDTO = new APIExtensionsDTO {
                    PathInputException = (args.PathExceptionFileStore ?? "PathExceptionFileStore"),
                    CollInputException = args.CollExceptionFileStore ?? new List<string>()
                }, 
            };

            return argsDTO;
        }

        /// <summary>
        /// Checks each endpoint and throws when any reports a problem, so whenever it returns, the
        /// result is the empty string.
        /// </summary>
        public string RegisterEndpointForPaths(Tuple<string, string, string>[] paths) {
            // Entries whose folder is null, empty or starts with "{" are skipped without calling
            // registerEndpoint; replies are trimmed and blank ones dropped, the rest joined with
            // CRLF.
            var lineMsgs = string.Join("\r\n", paths.Where(p => !string.IsNullOrEmpty(p.Item1) && !p.Item1.StartsWith("{"))
                .Select(path => registerEndpoint(path).Trim()).Where(hint => !string.IsNullOrWhiteSpace(hint)));
            // The exception lists every path's folder, including skipped ones, followed by the
            // collected messages.
            if (!string.IsNullOrWhiteSpace(lineMsgs))
                throw new ArgumentException(
                    string.Format(
                        I18N.Resource.StreamFolderNotAccessible,
                        string.Join(",", paths.Select(path => path.Item1)),
                        lineMsgs));
            return lineMsgs;
        }

        /// <summary>
        /// Checks the input, output and exception-store endpoints with their own credentials.
        /// </summary>
        public string RegisterEndpointForPaths_StreamFileInOut(APISourceStreamBase args) {
            return RegisterEndpointForPaths(new[]{
                new Tuple<string,string,string>(args.InFolder, args.InUser, args.InPassword), 
                new Tuple<string,string,string>(args.OutFolder, args.OutUser, args.OutPassword),
                new Tuple<string,string,string>(args.PathExceptionFileStore, args.OutExceptionUser, args.OutExceptionPassword)});
        }

        /// <summary>
        /// Static, so shared by every instance: maps a work-copy path to the input files that were
        /// read in place instead of copied. The input stage stores the list and the output stages
        /// read it with the indexer, which throws KeyNotFoundException if no entry was stored under
        /// that path.
        /// </summary>
        private static IDictionary<string, string[]> _workPathSourceCopy_FilesMap = new Dictionary<string, string[]>();
        /// <summary>
        /// Deletes from InFolder each file whose name matches a processed input, then drops the
        /// session entry for this work path.
        /// </summary>
        private void LocalSourceOutputAnyRedirect_End(APISourceStreamBase args, string workPathSourceCopy) {
            var key = workPathSourceCopy;
            // True when the work path redirects back to the input folder, in which case nothing
            // was copied and the file list comes from the session map.
            var isLocal2RemoteFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            // In the copy case every file now in the work folder is taken as processed.
            var files = (!isLocal2RemoteFolderScenario) ? Directory.GetFiles(workPathSourceCopy) : _workPathSourceCopy_FilesMap[key];
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Output:using NormTransProvider input path:{0}", isLocal2RemoteFolderScenario ? "file list from session" : workPathSourceCopy);
            // All with a lambda that always returns true is used only to visit every file.
            files.All(file => {
                var backSourceInputFile = Path.Combine(args.InFolder, Path.GetFileName(file));
                if (File.Exists(backSourceInputFile))
                    File.Delete(backSourceInputFile);
                return true;
            });
            // Removing the entry means a second output stage for the same work path can no longer
            // find the list in the redirect case.
            if (_workPathSourceCopy_FilesMap.ContainsKey(key)) _workPathSourceCopy_FilesMap.Remove(key);
        }

        /// <summary>
        /// Returns (handled, readInPlace, files). It also sets argsDTO.InputFolder as a side
        /// effect, so callers get the redirected folder even when they only test.
        /// </summary>
        public Tuple<bool, bool, string[]> LocalSourceInputAnyRedirect_Test(APISourceStreamBase args, PuzzleTransformArgs argsDTO, string workPathSourceCopy) {
            // Non-file-system inputs and API origin paths are left alone: (false, false, null) and
            // InputFolder unchanged.
            if (!SuggestionsHelper.IsFileSystem(args.InFolder))
                return new Tuple<bool, bool, string[]>(false, false, null);
            if (SuggestionsHelper.IsAPIOriginPath(args.InFolder, workPathSourceCopy))
                return new Tuple<bool, bool, string[]>(false, false, null);
            // Throws ArgumentException if the input endpoint reports a problem.
            RegisterEndpointForPaths(new[] { new Tuple<string, string, string>(args.InFolder, args.InUser, args.InPassword) });
            var isInput2RemoteWorkFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            if (isInput2RemoteWorkFolderScenario)
                argsDTO.InputFolder = args.InFolder;
            else
                argsDTO.InputFolder = workPathSourceCopy;
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("INPUT:using NormTransProvider input path:{0}", argsDTO.InputFolder);
            // Files matching FileFilter, oldest LastWriteTime first, so a fetch limit later keeps
            // the oldest ones.
            var files = Directory.GetFiles(args.InFolder, args.FileFilter)
                .Select(i => new FileInfo(i)).OrderBy(i => i.LastWriteTime).Select(i => i.FullName).ToArray();
            // An empty match stops the run here rather than producing an empty extract.
            if (files.Length == 0)
                throw new ArgumentException(
                    "No " + args.FileFilter + " files found under " +
                    args.InFolder);
            return new Tuple<bool, bool, string[]>(true, isInput2RemoteWorkFolderScenario, files);
        }
        /// <summary>
        /// Prepares inputs for the extract: copies the selected files into the work folder, or
        /// records them in the session map for in-place reading.
        /// </summary>
        private void LocalSourceInputAnyRedirect_Begin(APISourceStreamBase args, PuzzleTransformArgs argsDTO, string workPathSourceCopy) {
            var test = LocalSourceInputAnyRedirect_Test(args, argsDTO, workPathSourceCopy);
            if (!test.Item1)
                return;
            var files = test.Item3;
            // Example: InputFetchSize 3 with five matching files keeps the three oldest.
            if (argsDTO.InputFetchSize.HasValue && 0 < argsDTO.InputFetchSize) files = files.Take(argsDTO.InputFetchSize.Value).ToArray();
            var isInput2RemoteWorkFolderScenario = test.Item2;
            {
                // Copy case: files are copied by name into the work folder, overwriting same-named
                // files already there.
                if (!isInput2RemoteWorkFolderScenario) {
                    SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("INPUT:copy NormTransProvider input path:{0}", args.InFolder);
                    files.All(file => { File.Copy(file, Path.Combine(workPathSourceCopy, Path.GetFileName(file)), true); return true; });
                } else {
                    // In-place case: the list is stored under the work path so the output stage
                    // can find and later delete exactly these files.
                    var key = workPathSourceCopy;
                    _workPathSourceCopy_FilesMap[key] = files;
                    argsDTO.InputFiles = files;
                }
            }

        }

        private void LocalSourceInputAnyRedirect_End(APISourceStreamBase args, PuzzleTransformArgs argsDTO, string workPathSourceCopy) {
        }

        /// <summary>
        /// Only checks the output and exception-store endpoints before the overwrite transform
        /// runs.
        /// </summary>
        private void LocalSourceOutputUpdateRedirect_Begin(APISourceStreamBase args, AdapterTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite) {
            RegisterEndpointForPaths(new[]{
                new Tuple<string,string,string>(args.OutFolder, args.OutUser, args.OutPassword), 
                new Tuple<string,string,string>(args.PathExceptionFileStore, args.OutExceptionUser, args.OutExceptionPassword)});
        }

        /// <summary>
        /// Runs after the overwrite transform: settles the folders, publishes results to OutFolder
        /// and then deletes the processed source files.
        /// </summary>
        private void LocalSourceOutputUpdateRedirect_End(APISourceStreamBase args, AdapterTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite) {
            {
                // Sets InputFolder and InputFiles again from the session map, which must still
                // hold the entry at this point.
                FixArgsDTO(args, argsDTO, workPathSourceCopy);
                // When the overwrite folder redirects to OutFolder, results are already in place
                // and no copy is needed.
                var isOutputLocal2RemoteFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.OutFolder, workPathOverwrite);
                if (isOutputLocal2RemoteFolderScenario)
                    argsDTO.OutputFolder = args.OutFolder;
                else
                    argsDTO.OutputFolder = workPathOverwrite;
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("UPDATE:using NormTransProvider  input path:{0}", argsDTO.InputFolder);
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("UPDATE:using NormTransProvider output path:{0}", argsDTO.OutputFolder);
                // Every file in the overwrite folder is copied to OutFolder, overwriting
                // same-named files.
                if (!isOutputLocal2RemoteFolderScenario) {
                    var files = Directory.GetFiles(workPathOverwrite);
                    files.All(file => { File.Copy(file, Path.Combine(args.OutFolder, Path.GetFileName(file)), true); return true; });
                }
            }
            // Source deletion comes last, after results have been copied out.
            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);
        }

        /// <summary>
        /// Points the args at the real inputs: the source folder plus the session file list when
        /// reading in place, otherwise the work copy.
        /// </summary>
        private static void FixArgsDTO(APISourceStreamBase args, AdapterTransformArgs argsDTO, string workPathSourceCopy) {
            var key = workPathSourceCopy;
            var isInput2RemoteWorkFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            if (isInput2RemoteWorkFolderScenario) {
                argsDTO.InputFolder = args.InFolder;
                argsDTO.InputFiles = _workPathSourceCopy_FilesMap[key];
            } else
                argsDTO.InputFolder = workPathSourceCopy;
        }

        /// <summary>
        /// Checks the input, output and exception endpoints; any failure throws before anything is
        /// copied.
        /// </summary>
        private void LocalSourceOutputMoveRedirect_Begin(APISourceStreamBase args, string workPathSourceCopy) {
            RegisterEndpointForPaths_StreamFileInOut(args);
        }

        /// <summary>
        /// Moves the processed inputs: copies them into OutFolder and then deletes them from
        /// InFolder.
        /// </summary>
        private void LocalSourceOutputMoveRedirect_End(APISourceStreamBase args, PuzzleTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite) {
            var key = workPathSourceCopy;
            var isInput2RemoteWorkFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            if (isInput2RemoteWorkFolderScenario) {
                argsDTO.InputFolder = args.InFolder;
                argsDTO.InputFiles = _workPathSourceCopy_FilesMap[key];
            } else
                argsDTO.InputFolder = workPathSourceCopy;
            {
                // OutputFolder is set here as in the update flow and is used in the log lines that
                // follow.
                var isOutputLocal2RemoteFolderScenario = SuggestionsHelper.IsRedirect2OriginPath(args.OutFolder, workPathOverwrite);
                if (isOutputLocal2RemoteFolderScenario)
                    argsDTO.OutputFolder = args.OutFolder;
                else
                    argsDTO.OutputFolder = workPathOverwrite;
                {
                    // Copy case lists the work folder; in-place case uses the stored source paths.
                    var files = (!isInput2RemoteWorkFolderScenario) ? Directory.GetFiles(workPathSourceCopy) : _workPathSourceCopy_FilesMap[key];
                    SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Output:using NormTransProvider input path:{0}", isInput2RemoteWorkFolderScenario ? "file list from session" : workPathSourceCopy);
                    SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Output:using NormTransProvider output path:{0}", argsDTO.OutputFolder);
                    // Files are copied by name into OutFolder with overwrite.
                    files.All(file => { File.Copy(file, Path.Combine(args.OutFolder, Path.GetFileName(file)), true); return true; });
                }
            }
            // Deleting after the copy turns the copy into a move.
            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);

        }

        /// <summary>
        /// Only the input endpoint is checked, since deletion touches nothing else.
        /// </summary>
        private void LocalSourceOutputDeleteRedirect_Begin(APISourceStreamBase args, string workPathSourceCopy) {
            RegisterEndpointForPaths(new[] {
                new Tuple<string,string,string>(args.InFolder, args.InUser, args.InPassword)});
        }

        /// <summary>
        /// Deletion is just the shared source cleanup; no transform or copy happens.
        /// </summary>
        private void LocalSourceOutputDeleteRedirect_End(APISourceStreamBase args, string workPathSourceCopy) {
            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);
        }

        /// <summary>
        /// Runs the file extract on a fresh transformer. TransformConfigObject must be a
        /// PuzzleTransformConfig or null, because of the cast below.
        /// </summary>
        private void ExtractFile2Csv_Internal(PuzzleTransformArgs args) {
            var transformer = new FilePuzzleTransform();
            // Copies every entry of the static factory maps into this transformer's own director
            // maps.
            XmlPuzzleTransform.FactorShapeDirectorMap().All(
                item => { transformer.ShapeDirectorMap[item.Key] = item.Value; return true; });
            XmlPuzzleTransform.FactorRowDirectorMap().All(
                item => { transformer.RowDirectorMap[item.Key] = item.Value; return true; });
            // A null cancellation source is passed, so Transform creates its own.
            transformer.Transform(
                args.InputFolder,
                args.InputFiles,
                args.OutputFolder,
                args.TransformConfig,
                (PuzzleTransformConfig)args.TransformConfigObject,
                args.OutGoingRowCountInBatch,
                args.OutGoingRowTiggerByShapeSize,
                args.OutGoingFileCountInBatch,
                args.InputParallelOptions,
                args.OutputParallelOptions,
                args.InputFetchSize,
                null,
                args.ApiExtensionsDTO
                );
        }

        /// <summary>
        /// Extract stage used by every flow: writes the output into workPathExtract and reads input
        /// from wherever the redirect step chose.
        /// </summary>
        private void ExtractFile2Csv(APISourceStreamBase args, string workPathSourceCopy, string workPathExtract) {
            var argsDTO = FactorPuzzleTransformArgs(args);
            // Repeats the rule from FactorPuzzleTransformArgs, so a batch size of 0 or less gives
            // null.
            argsDTO.InputFetchSize = 0 >= args.BatchSize ? default(int?) : args.BatchSize;
            // The extract output goes to the work extract folder, not to OutFolder.
            argsDTO.OutputFolder = workPathExtract;
            // If the test step declines, InputFolder stays as InFolder and no files are copied or
            // recorded.
            LocalSourceInputAnyRedirect_Begin(args, argsDTO, workPathSourceCopy);
            ExtractFile2Csv_Internal(argsDTO);
            LocalSourceInputAnyRedirect_End(args, argsDTO, workPathSourceCopy);
        }

        /// <summary>
        /// Runs the extract straight from InFolder to OutFolder with no work folders or session
        /// state.
        /// </summary>
        public void ExtractToFolder(object dto) {
            ExtractFile2Csv_Internal(FactorPuzzleTransformArgs((APISourceStreamBase)dto));
        }

        public void OverwriteSource(object dto) {
            OverwriteFile2File(FactorAdapterTransformArgs((APISourceStreamBase)dto));
        }

        /// <summary>
        /// Throws on failure; otherwise returns an empty string.
        /// </summary>
        public string TestUpdateConnection(object dto) {
            return RegisterEndpointForPaths_StreamFileInOut((APISourceStreamBase)dto);
        }

        public string TestMoveConnection(object dto) {
            return RegisterEndpointForPaths_StreamFileInOut((APISourceStreamBase)dto);
        }

        /// <summary>
        /// Only the input endpoint matters for the delete flow.
        /// </summary>
        public string TestDeleteConnection(object dto) {
            var args = (APISourceStreamBase)dto;
            return RegisterEndpointForPaths(new[]{ new Tuple<string, string, string>(args.InFolder, args.InUser, args.InPassword)});
        }

        /// <summary>
        /// Extract stage of the update flow; its workPathSourceCopy must match the one later passed
        /// to Update_OverwriteSource.
        /// </summary>
        public void Update_ExtractToFolder(object dto, string workPathSourceCopy, string workPathExtract) {
            ExtractFile2Csv((APISourceStreamBase)dto, workPathSourceCopy, workPathExtract);
        }

        /// <summary>
        /// Output stage of the update flow; FixArgsDTO must run first so OverwriteFile2File
        /// receives the real input folder and files.
        /// </summary>
        public void Update_OverwriteSource(object dto, string workPathSourceCopy, string workPathOverwrite) {
            var args = (APISourceStreamBase)dto;
            var argsDTO = FactorAdapterTransformArgs((APISourceStreamBase)dto);
            FixArgsDTO(args, argsDTO, workPathSourceCopy);
            // Endpoint checks run before any output is written.
            LocalSourceOutputUpdateRedirect_Begin(args, argsDTO, workPathSourceCopy, workPathOverwrite);
            OverwriteFile2File(argsDTO);
            // Runs only if the transform returned without throwing.
            LocalSourceOutputUpdateRedirect_End(args, argsDTO, workPathSourceCopy, workPathOverwrite);
        }

        public void Move_ExtractToFolder(object dto, string workPathSourceCopy, string workPathExtract) {
            ExtractFile2Csv((APISourceStreamBase)dto, workPathSourceCopy, workPathExtract);
        }

        /// <summary>
        /// Output stage of the move flow; no transform runs, argsDTO only carries the chosen
        /// folders.
        /// </summary>
        public void Move_MoveSource(object dto, string workPathSourceCopy, string workPathOverwrite) {
            var args = (APISourceStreamBase)dto;
            var argsDTO = FactorPuzzleTransformArgs((APISourceStreamBase)dto);
            LocalSourceOutputMoveRedirect_Begin(args, workPathSourceCopy);
            LocalSourceOutputMoveRedirect_End(args, argsDTO, workPathSourceCopy, workPathOverwrite);
        }

        public void Delete_ExtractToFolder(object dto, string workPathSourceCopy, string workPathExtract) {
            ExtractFile2Csv((APISourceStreamBase)dto, workPathSourceCopy, workPathExtract);
        }

        /// <summary>
        /// Checks the input endpoint, then deletes the source files matching the inputs recorded by
        /// the extract stage.
        /// </summary>
        public void Delete_DeleteSource(object dto, string workPathSourceCopy) {
            var args = (APISourceStreamBase)dto;
            LocalSourceOutputDeleteRedirect_Begin(args, workPathSourceCopy);
            LocalSourceOutputDeleteRedirect_End(args, workPathSourceCopy);
        }

        public void None_ExtractToFolder(object dto, string workPathSourceCopy, string workPathExtract) {
            ExtractFile2Csv((APISourceStreamBase)dto, workPathSourceCopy, workPathExtract);
        }

        public void None_None(object dto) {
        }
    }
}
