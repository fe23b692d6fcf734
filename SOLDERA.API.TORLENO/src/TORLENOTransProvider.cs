/*
 * Runs jobs over folders of .xsf files through delegates supplied by the host: each driver action
 * extracts the sources to CSV, then updates, moves, deletes or leaves them. Folders are checked
 * through registerEndpoint first, and any returned hint aborts with an ArgumentException.
 * Extraction either copies the oldest .xsf files into a work copy folder or, when that work path
 * redirects to the input folder, records their paths in a static map keyed by it. The update, move
 * and delete steps act on those same files, then delete them from the input folder and drop the
 * map entry, so each must follow the extraction that used the same work path.
 */
using SOLDERA.API.TORLENO.AbstractCollider;
using SOLDERA.API.TORLENO.AbstractCollider.PuzzleBox;
using SOLDERA.API.TORLENO.ExceptionReporter;
using SOLDERA.API.TORLENO.StatementUp;
using SOLDERA.API.TORLENO.XSFTransform;
using SOLDERA.API.TORLENO.XSFTransform.ConfigDTO;
using SOLDERA.API.TORLENO.XSFxmlModification.XmlAdapter;
using SOLDERALog;
using TORSATRA.ExtendApi;
using torsatra.Common.DataAccess.Types;
using torsatra.Common.DataAccess.Util;
using torsatra.Common.DTO.Jober.DataSource;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using XSFTransform;
using XsfTrans.ExceptionReporter;
using SOLDERA.API.TORLENO;

namespace SOLDERA.API.TORLENO
{
    public class TORLENOTransProvider
    {
        /// <summary>
        /// These three delegates are handed unchanged to each adapter transformer built in
        /// OverwriteTORLENOXsf2Xsf, and this class never calls them itself.
        /// </summary>
        Func<String, String, String> getHostIdValue;
        Func<String, String, DataTable> getAppDataTable;
        Func<String, DataTable> getReleaseIdValue;

        /// <summary>
        /// Takes a (folder, user, password) triple and returns a hint text.
        /// RegisterEndpointForPaths treats an empty or whitespace result as success and any other
        /// text as a failure.
        /// </summary>
        Func<Tuple<string, string, string>, string> registerEndpoint;

        //transform build configs             
        public Func<string> readPuzzleTransformConfig;
        /// <summary>
        /// Called on every FactorXSF2XSFAdapterTransformArgs call, whereas the puzzle config reader
        /// is called only when the source carries no config object.
        /// </summary>
        Func<string> readAdapterTransformConfig;

        public TORLENOTransProvider(
            Func<String, String, String> getHostIdValue,
            Func<String, String, DataTable> getAppDataTable,
            Func<String, DataTable> getReleaseIdValue,
            Func<Tuple<string, string, string>, string> registerEndpoint,           
            Func<string> readPuzzleTransformConfig,
            Func<string> readAdapterTransformConfig
            )
        {
            this.getHostIdValue = getHostIdValue;
            this.getAppDataTable = getAppDataTable;
            this.getReleaseIdValue = getReleaseIdValue;
            this.registerEndpoint = registerEndpoint;            
            
            this.readPuzzleTransformConfig = readPuzzleTransformConfig;
            this.readAdapterTransformConfig = readAdapterTransformConfig;
        }

        /// <summary>
        /// Maps the source onto puzzle-transform arguments. A BatchSize of 5 gives a fetch size of
        /// 5, while 0 or less gives null, so every file is taken. A missing exception path falls
        /// back to the literal "PathXSFException" and a missing list falls back to an empty one.
        /// </summary>
        public XSF2CSVPuzzleTransformArgs FactorXSF2CSVPuzzleTransformArgs(XSFFileSource args){
            var argsDTO = new XSF2CSVPuzzleTransformArgs() {
                InputFolder = args.InFolder,
                OutputFolder = args.OutFolder,
                InputFetchSize = 0 < args.BatchSize ? (Int32?)args.BatchSize : null,
                TransformConfig = args.PuzzleTransConfigObject == null ? readPuzzleTransformConfig() : null,
                TransformConfigObject = args.PuzzleTransConfigObject,
                ApiExtensionsDTO = new APIExtensionsDTO()
                {
                    PathXSFException = args.PathXSFException ?? "PathXSFException",
                    CollXSFException = args.CollXSFException ?? new List<string>() {  }
                }
            };
            return argsDTO;
        }

        /// <summary>
        /// Same mapping for the adapter transform, except that the adapter config reader is always
        /// called and no exception settings are filled in.
        /// </summary>
        public XSF2XSFAdapterTransformArgs FactorXSF2XSFAdapterTransformArgs(XSFFileSource args) {
            var argsDTO = new XSF2XSFAdapterTransformArgs() {
                InputFolder = args.InFolder,
                OutputFolder = args.OutFolder,
                InputFetchSize = (0 < args.BatchSize) ? (Int32?)args.BatchSize : null, //not valid related to extraction step
                TransformConfig = readAdapterTransformConfig(),
            };
            return argsDTO;
        }

        /// <summary>
        /// Checks each path with registerEndpoint, skipping paths whose folder is empty or starts
        /// with "{", and joins the trimmed non-blank hints with CRLF. If any hint remains it
        /// throws, naming every folder including the skipped ones, so a normal return always yields
        /// an empty string. For example, hints "" and " denied " produce "denied" and then the
        /// exception.
        /// </summary>
        public string RegisterEndpointForPaths(Tuple<string, string, string>[] paths)
        {
            var output = string.Join("\r\n", paths
                    .Where(p => !string.IsNullOrEmpty(p.Item1) && !p.Item1.StartsWith("{"))
                    .Select(path => registerEndpoint(path).Trim())
                    .Where(hint => !string.IsNullOrWhiteSpace(hint))
                );

            if ( !string.IsNullOrWhiteSpace(output) )
                throw new System.ArgumentException(string.Format(I18N.Resource.HPUDXSFFolderNotAccessible, string.Join(",", paths.Select(path => path.Item1)), output));

            return output;
        }

        /// <summary>
        /// Checks the input, output and exception folders, each with its own user and password.
        /// </summary>
        public string RegisterEndpointForPaths_TORLENOInOut(XSFFileSource args)
        {
            return RegisterEndpointForPaths(
                new Tuple<string, string, string>[]{
                    new Tuple<string, string, string>(args.InFolder, args.InUser, args.InPassword),
                    new Tuple<string, string, string>(args.OutFolder, args.OutUser, args.OutPassword),
                    new Tuple<string, string, string>(args.PathXSFException, args.OutExceptionUser, args.OutExceptionPassword),
                });
        }

        #region // shared local source code redirect for actions ( extract, delete old, overwrite/make new)
        /// <summary>
        /// Static, so it is shared by all instances: maps a work copy path to the ordered input
        /// file list chosen at extraction when that path redirects to the input folder. Entries are
        /// added in LocalSourceInputAnyRedirect_Begin and removed in
        /// LocalSourceOutputAnyRedirect_End.
        /// </summary>
        static IDictionary<string, string[]> _workPathSourceCopy_FilesMap = new Dictionary<string, string[]>();

        /// <summary>
        /// Deletes from the input folder every file whose name matches a file picked for the job:
        /// the session list when redirected, otherwise whatever sits in the work copy folder. For a
        /// session entry ending in a.xsf, InFolder/a.xsf is removed, and names that no longer exist
        /// are skipped.
        /// </summary>
        void LocalSourceOutputAnyRedirect_End(XSFFileSource args, string workPathSourceCopy)
        {
            
            var origin = workPathSourceCopy;//   SourceCopy = SourceOrigin + guid
            var is_redirect = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            // In the redirect case the map entry must already exist, or the indexer throws
            // KeyNotFoundException.
            var sources = is_redirect ?  _workPathSourceCopy_FilesMap[origin] : System.IO.Directory.GetFiles(workPathSourceCopy);
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat( "Output:using XSF input path:{0}", (is_redirect ? "file list from session" : workPathSourceCopy) );

            // All with a lambda that always returns true visits every file, because All stops at
            // the first false.
            sources.All(
                file =>
                {
                    var output = Path.Combine(args.InFolder, Path.GetFileName(file));
                    if (System.IO.File.Exists(output))
                        System.IO.File.Delete(output);
                    return true;
                });

            // Removing the entry ends the session for this work path, so a later redirect lookup
            // for it would throw.
            if( _workPathSourceCopy_FilesMap.ContainsKey(origin) ){
                _workPathSourceCopy_FilesMap.Remove(origin);
            }
        }

        /// <summary>
        /// Prepares extraction input. Nothing happens when the work path counts as an API origin
        /// path. Otherwise the input folder is checked, and the transform then reads either
        /// straight from InFolder with an explicit file list (redirect) or from copies placed in
        /// the work folder.
        /// </summary>
        void LocalSourceInputAnyRedirect_Begin(XSFFileSource args, XSF2CSVPuzzleTransformArgs argsDTO, string workPathSourceCopy)
        {
            if (SuggestionsHelper.IsAPIOriginPath(args.InFolder, workPathSourceCopy))
                return;

            var origin = workPathSourceCopy;//   SourceCopy = SourceOrigin + guid

            RegisterEndpointForPaths(new Tuple<string, string, string>[] 
                {
                        new Tuple<string, string, string>(args.InFolder, args.InUser, args.InPassword)
                });

            var is_redirect = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            argsDTO.InputFolder = is_redirect ?  args.InFolder : workPathSourceCopy;            
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("INPUT:using XSF input path:{0}", argsDTO.InputFolder);

            // Sorts oldest first by last write time: files written in the order b, a, c are listed
            // b, a, c, and with a fetch size of 2 only b and a are kept.
            var sources = System.IO.Directory.GetFiles(args.InFolder, "*.xsf")
                .Select(i => new FileInfo(i)/*select a Date*/).OrderBy(i => i.LastWriteTime/*overtime order*/).Select(i => i.FullName).ToArray()/*restore from Date*/;

            // An input folder with no .xsf files aborts before the map or the work folder is
            // touched.
            if( sources.Length == 0)
                throw new System.ArgumentException("No .xsf files found at " + args.InFolder);

            if (argsDTO.InputFetchSize.HasValue && 0 < argsDTO.InputFetchSize.Value)
                sources = sources.Take(argsDTO.InputFetchSize.Value).ToArray();

            if (!is_redirect)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("INPUT:copy XSF input path:{0}", args.InFolder);

                sources.All(
                    file =>
                    {
                        // The copy overwrites any file of the same name already in the work
                        // folder.
                        System.IO.File.Copy(file, Path.Combine(workPathSourceCopy, Path.GetFileName(file)), true);
                        return true;
                    });
            }
            else
            {
                // The list is stored for the follow-up step, which reads it back by this work
                // path; the transform also receives it as its explicit input list.
                _workPathSourceCopy_FilesMap[origin] = sources;
                argsDTO.InputFiles = sources;//for more complex warehouse, it should be an file manipulator, we then replace it into the file list method.
            }            
            
        }

        void LocalSourceInputAnyRedirect_End(XSFFileSource args, XSF2CSVPuzzleTransformArgs argsDTO, string workPathSourceCopy)
        {
        }

        /// <summary>
        /// Checks only the output and exception folders; the input folder is not checked here.
        /// </summary>
        void LocalSourceOutputUpdateRedirect_Begin(XSFFileSource args, XSF2XSFAdapterTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite)
        {
            RegisterEndpointForPaths(
                new Tuple<string, string, string>[]{
                    new Tuple<string, string, string>(args.OutFolder, args.OutUser, args.OutPassword),
                    new Tuple<string, string, string>(args.PathXSFException, args.OutExceptionUser, args.OutExceptionPassword),
                });                
        }

        /// <summary>
        /// Runs after the adapter transform. It sets the input again, uses OutFolder directly when
        /// the overwrite path redirects to it and otherwise copies every file from the overwrite
        /// folder into OutFolder, then removes the originals from InFolder.
        /// </summary>
        void LocalSourceOutputUpdateRedirect_End(XSFFileSource args, XSF2XSFAdapterTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite){

            FixArgsDTO(args, argsDTO, workPathSourceCopy);

            var is_redirect = SuggestionsHelper.IsRedirect2OriginPath(args.OutFolder, workPathOverwrite);
            argsDTO.OutputFolder = is_redirect ?  args.OutFolder : workPathOverwrite;            
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("UPDATE:using XSF  input path:{0}", argsDTO.InputFolder);
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("UPDATE:using XSF output path:{0}", argsDTO.OutputFolder);

            if( !is_redirect ){
                var sources = System.IO.Directory.GetFiles(workPathOverwrite);
                sources.All(
                    file =>
                    {
                        // The copy overwrites any file of the same name in OutFolder.
                        System.IO.File.Copy(file, Path.Combine(args.OutFolder, Path.GetFileName(file)), true);
                        return true;
                    });
            }

            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);//local front code
        }        

        /// <summary>
        /// Points the adapter input at InFolder plus the session file list when redirected, and
        /// otherwise at the work copy folder. The redirect branch needs the map entry written
        /// during extraction.
        /// </summary>
        static void FixArgsDTO(XSFFileSource args, XSF2XSFAdapterTransformArgs argsDTO, string workPathSourceCopy)
        {
            var origin = workPathSourceCopy;//   SourceCopy = SourceOrigin + guid
            var is_redirect = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            if (is_redirect)
            {
                argsDTO.InputFolder = args.InFolder;
                argsDTO.InputFiles = _workPathSourceCopy_FilesMap[origin];
            }
            else
            {
                argsDTO.InputFolder = workPathSourceCopy;                
            }
        }

        void LocalSourceOutputMoveRedirect_Begin(XSFFileSource args, string workPathSourceCopy)
        {
            RegisterEndpointForPaths_TORLENOInOut(args);          
        }

        /// <summary>
        /// Move step: sets the input and output on the args, which are read here only for logging.
        /// It then copies each picked file into OutFolder and deletes the originals from InFolder,
        /// so the net effect is a move.
        /// </summary>
        void LocalSourceOutputMoveRedirect_End(XSFFileSource args, XSF2CSVPuzzleTransformArgs argsDTO, string workPathSourceCopy, string workPathOverwrite)
        {

            var origin = workPathSourceCopy;//   SourceCopy = SourceOrigin + guid
            var is_redirect = SuggestionsHelper.IsRedirect2OriginPath(args.InFolder, workPathSourceCopy);
            if (is_redirect)
            {
                argsDTO.InputFolder = args.InFolder;
                argsDTO.InputFiles = _workPathSourceCopy_FilesMap[origin];
            }
            else
            {
                argsDTO.InputFolder = workPathSourceCopy;
            }

            var is_redirect_out = SuggestionsHelper.IsRedirect2OriginPath(args.OutFolder, workPathOverwrite);
            if (is_redirect_out)
            {
                argsDTO.OutputFolder = args.OutFolder;                
            }
            else
            {
                argsDTO.OutputFolder = workPathOverwrite;
            }

            var sources = is_redirect ? _workPathSourceCopy_FilesMap[origin] : System.IO.Directory.GetFiles(workPathSourceCopy);
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Output:using XSF input path:{0}", ( is_redirect ? "file list from session" : workPathSourceCopy ) );
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Output:using XSF output path:{0}", argsDTO.OutputFolder);
            sources.All(
                file =>
                {
                    // The files are copied unchanged, overwriting same-named files. A copy that
                    // throws stops the method before the deletion, so the originals stay in
                    // InFolder.
                    System.IO.File.Copy(file, Path.Combine(args.OutFolder, Path.GetFileName(file)), true);
                    return true;
                });

            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);//local front code
        }
        
        /// <summary>
        /// The delete action touches only the input folder, so only that folder is checked before
        /// the matching files are removed from it.
        /// </summary>
        void LocalSourceOutputDeleteRedirect_Begin(XSFFileSource args, string workPathSourceCopy)
        {
            RegisterEndpointForPaths(
                new Tuple<string, string, string>[] 
                {
                    new Tuple<string, string, string>(args.InFolder, args.InUser, args.InPassword)
                });
        }

        void LocalSourceOutputDeleteRedirect_End(XSFFileSource args, string workPathSourceCopy)
        {
            LocalSourceOutputAnyRedirect_End(args, workPathSourceCopy);//local front code
        }
        #endregion
        
        #region // support functions

        /// <summary>
        /// Builds a new transformer on each call and fills its maps from the factories; an entry
        /// whose key is already present replaces the earlier value.
        /// </summary>
        public void ExtractTORLENOXsf2Csv(XSF2CSVPuzzleTransformArgs args)
        {
            XSF2CSVPuzzleTransform transformer = new XSF2CSVPuzzleTransform();            
            HPUDXSF2CSVTransform.FactorShapeDirectorMap().All(
                item =>
                {
                    transformer.ShapeDirectorMap[item.Key] = item.Value;
                    return true;
                });
            HPUDXSF2CSVTransform.FactorRowDirectorMap().All(
                item =>
                {
                    transformer.RowDirectorMap[item.Key] = item.Value;
                    return true;
                });

            transformer.Transform(args);//ApplyCollidor..ApplyAPIExtenions()
        }

        /// <summary>
        /// Extraction shared by every driver action. Output goes to workPathExtract, and the Begin
        /// step must run before the transform because it sets InputFolder and, when redirected,
        /// InputFiles.
        /// </summary>
        public void ExtractXsf2Csv(XSFFileSource args, string workPathSourceCopy, string workPathExtract)
        {
            var argsDTO = FactorXSF2CSVPuzzleTransformArgs(args);
            argsDTO.InputFetchSize = 0 < args.BatchSize ? (Int32?)args.BatchSize : null;//extract has valid property
            argsDTO.OutputFolder = workPathExtract;

            LocalSourceInputAnyRedirect_Begin(args, argsDTO, workPathSourceCopy);

            ExtractTORLENOXsf2Csv(argsDTO);

            LocalSourceInputAnyRedirect_End(args, argsDTO, workPathSourceCopy);
        }

        /// <summary>
        /// Builds the adapter transformer in order: pointer map, the three lookup delegates from
        /// the constructor, then the route and type maps, and finally runs it over the args.
        /// </summary>
        public void OverwriteTORLENOXsf2Xsf(XSF2XSFAdapterTransformArgs args)
        {
            XSF2XSFAdapterTransform transformer = new XSF2XSFAdapterTransform();

            //apply node by node
            TORLENOAdapterTransform.FactorAdapterPointerMap().All(
                item => {
                    transformer.AdapterPointerMap[item.Key] = item.Value;
                    return true;
                });
            transformer.GetHostIdValue = getHostIdValue;
            transformer.GetAppDataTable = getAppDataTable;
            transformer.GetReleaseIdValue = getReleaseIdValue;

            //route code path adpater
            TORLENOAdapterTransform.FactorAdapterByRoutesMap().All(
                item => {
                    transformer.AdapterByRoutesMap[item.Key] = item.Value;
                    return true;
                });

            //node types replace
            TORLENOAdapterTransform.FactorAdapterByTypesMap().All(
                item => {
                    transformer.AdapterByTypesMap[item.Key] = item.Value;
                    return true;
                });

            //apply node by node
            transformer.Transform(args);//ApplyCollidor..ApplyAPIExtenions()
        }

        /// <summary>
        /// Extracts without work folders or endpoint checks, with the input and output folders
        /// taken straight from the source. A dto of any type other than XSFFileSource throws
        /// InvalidCastException.
        /// </summary>
        public void ExtractToFolder(/*TORLENOXsfSource*/Object dto)//single to one
        {
            var xsfSource = (XSFFileSource)dto;
            var argsDTO = FactorXSF2CSVPuzzleTransformArgs(xsfSource);
            ExtractTORLENOXsf2Csv(argsDTO);//ApplyCollidor..ApplyAPIExtenions()
        }

        /// <summary>
        /// Runs the adapter overwrite the same direct way, with no work folders and no endpoint
        /// checks.
        /// </summary>
        public void OverwriteSource(/*HPUDXSF2XSFSource*/Object dto)//single to one
        {
            var xsfSource = (XSFFileSource)dto;
            OverwriteTORLENOXsf2Xsf(FactorXSF2XSFAdapterTransformArgs(xsfSource));
        }

        /// <summary>
        /// Returns an empty string when all three folders pass; otherwise RegisterEndpointForPaths
        /// throws instead of returning the hints.
        /// </summary>
        public string TestUpdateConnection(/*TORLENOXsfSource*/Object dto)
        {
            return RegisterEndpointForPaths_TORLENOInOut((XSFFileSource)dto);
        }

        public string TestMoveConnection(/*TORLENOXsfSource*/Object dto)
        {
            return RegisterEndpointForPaths_TORLENOInOut((XSFFileSource)dto);            
        }

        /// <summary>
        /// Checks only the input folder, because that is the only folder the delete step touches.
        /// </summary>
        public string TestDeleteConnection(/*TORLENOXsfSource*/Object dto)
        {
            var xsfSource = (XSFFileSource)dto;
            return RegisterEndpointForPaths(
                new Tuple<string, string, string>[] 
                {
                    new Tuple<string, string, string>(xsfSource.InFolder, xsfSource.InUser, xsfSource.InPassword)
                });
        }
        #endregion

        #region // driver pattern actions: extract csv, delete sources, update sources, move sources

        /// <summary>
        /// Every *_ExtractToFolder action runs the same extraction; the actions differ only in the
        /// follow-up step paired with them.
        /// </summary>
        public void Update_ExtractToFolder(/*HPUDXSF2XSFSource*/Object dto, string workPathSourceCopy, string workPathExtract)
        {
            ExtractXsf2Csv((XSFFileSource)dto, workPathSourceCopy, workPathExtract);
        }
        /// <summary>
        /// Input settings are taken from the session before the folders are checked and the
        /// transform runs, and the End step copies the results and deletes the originals. This must
        /// therefore follow the extraction that used the same workPathSourceCopy.
        /// </summary>
        public void Update_OverwriteSource(/*HPUDXSF2XSFSource*/Object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            var xsfSource = (XSFFileSource)dto;
            var argsDTO = FactorXSF2XSFAdapterTransformArgs(xsfSource);

            FixArgsDTO(xsfSource, argsDTO, workPathSourceCopy);
            LocalSourceOutputUpdateRedirect_Begin(xsfSource, argsDTO, workPathSourceCopy, workPathOverwrite);

            OverwriteTORLENOXsf2Xsf(argsDTO);//ApplyCollidor..ApplyAPIExtenions()
            LocalSourceOutputUpdateRedirect_End(xsfSource, argsDTO, workPathSourceCopy, workPathOverwrite);
        }
        public void Move_ExtractToFolder(/*HPUDXSF2XSFSource*/Object dto, string workPathSourceCopy, string workPathExtract)
        {
            ExtractXsf2Csv((XSFFileSource)dto, workPathSourceCopy, workPathExtract);
        }
        /// <summary>
        /// No transform runs here; the puzzle args built here only carry the folder settings into
        /// the move step.
        /// </summary>
        public void Move_MoveSource(/*HPUDXSF2XSFSource*/Object dto, string workPathSourceCopy, string workPathOverwrite)
        {
            var xsfSource = (XSFFileSource)dto;
            var argsDTO = FactorXSF2CSVPuzzleTransformArgs(xsfSource);

            LocalSourceOutputMoveRedirect_Begin(xsfSource, workPathSourceCopy);           

            LocalSourceOutputMoveRedirect_End(xsfSource, argsDTO, workPathSourceCopy, workPathOverwrite);
        }
        public void Delete_ExtractToFolder(/*TORLENOXsfSource*/Object dto, string workPathSourceCopy, string workPathExtract)
        {
            ExtractXsf2Csv((XSFFileSource)dto, workPathSourceCopy, workPathExtract);
        }
        /// <summary>
        /// Checks the input folder, then removes the files picked during extraction from it.
        /// </summary>
        public void Delete_DeleteSource(/*TORLENOXsfSource*/Object dto, string workPathSourceCopy)
        {
            var xsfSource = (XSFFileSource)dto;
            LocalSourceOutputDeleteRedirect_Begin(xsfSource, workPathSourceCopy);

            LocalSourceOutputDeleteRedirect_End(xsfSource, workPathSourceCopy);
        }
        public void None_ExtractToFolder(/*TORLENOXsfSource*/Object dto, string workPathSourceCopy, string workPathExtract)
        {
            ExtractXsf2Csv((XSFFileSource)dto, workPathSourceCopy, workPathExtract);
        }
        /// <summary>
        /// No follow-up step: the extracted sources are left where they are.
        /// </summary>
        public void None_None(/*TORLENOXsfSource*/Object dto)
        {
            return;
        }
        #endregion
    }
}
