/*
 * Runs the extractor as a command-line tool: it parses dash-prefixed arguments into a task, then
 * either renders a configuration template, runs a database extraction into a zip, or downloads
 * result files over FTP/SFTP. RunCmd is the entry point. It attaches to the parent console, fills
 * an ExtractorTask whose zip, database-login and FTP objects are the same instances the Extractor
 * uses, and so passes command-line values straight to the extractor. It tests the FTP connection
 * when FTP options were given, then branches to TranslateTemplate or Invoke. Exit codes are 0 on
 * success, 1 for bad arguments or usage errors, and 2 for output, connection or download failures.
 */
using SOLDERALog;
using soldera.Extractor.DTO;
using soldera.Extractor.Ftp;
using soldera.Extractor.I18N;
using soldera.Extractor.Util;
using soldera.Extractor.VMUtil;
using torsatra.Common.Model;
using torsatra.Common.Util;
using ICSharpCode.SharpZipLib.Zip;
using NVelocity;
using NVelocity.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace soldera.Extractor
{
    /// <summary>
    /// Static console front end: every member is static, and the console attach/free pair brackets
    /// one RunCmd call.
    /// </summary>
    public static class ExtractorConsole
    {
        /// <summary>
        /// Win32 value that makes AttachConsole use the console of the process that started this
        /// one.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        #region Console

        /// <summary>
        /// Win32 imports, called only when the platform check reports Win32NT.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();
        #endregion Console

        #region InjectMethod
        /// <summary>
        /// Offers every dash argument to each injector, each taking the next argument as its value.
        /// Values are not skipped, so "-RS -O C:\test" passes "-O" as the value of RS, which RS
        /// ignores; O then gets "C:\test". It returns 1 when no argument matched any injector,
        /// which RunCmd turns into the usage text, and 0 otherwise.
        /// </summary>
        private static int InjectExtractorTask(string[] args, ExtractorTask extractorTask)
        {
            // Each injector returns true when it recognised the key. One key can match several
            // injectors: F is taken by both the zip rule and the template action.
            Func<string, string, bool>[] delegateArray = new Func<string, string, bool>[]
            {
                (key, value)=>InjectZipOutputRule(key,value,extractorTask.ZipOutputRule),

                (key,value)=>InjectSchemaRule(key,value,extractorTask.SchemaRule),

                (key,value)=>InjectFTPAction(key,value,extractorTask.FTPAction),

                (key,value)=>InjectDatabaseLogin(key,value,extractorTask.DBAction.DatabaseLogin),

                (key,value)=>InjectTemplate(key,value,extractorTask.TemplateAction),

            };



            bool isAlreadySetting = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                if (arg.StartsWith("-"))
                {
                    // Keys are upper-cased before matching, so "-o" and "-O" are the same option.
                    // Values keep their case.
                    string tKey = arg.Substring(1).ToUpper();
                    // A flag in last position gets an empty value, which flag-only options such as
                    // RS, UZ and DEL do not read.
                    string tValue = "";
                    if ((i + 1) < args.Length)
                        tValue = args[i + 1];

                    foreach (Func<string, string, bool> tDelegate in delegateArray)
                    {
                        // The non-short-circuit |= makes every injector run for every key, so a
                        // shared key like F reaches all of them.
                        isAlreadySetting |= tDelegate(tKey, tValue);
                    }

                }
            }
            if (!isAlreadySetting)
                return 1;

            return 0;
        }

        /// <summary>
        /// Handles template options. TC (template path) and TJ (JSON parameters) each switch the
        /// run into template mode. F alone does not, because it also names the zip output.
        /// </summary>
        private static bool InjectTemplate(string name, string value, TemplateAction tAction)
        {
            switch (name)
            {
                case "TC":
                    {
                        // RunCmd checks IsRunTemplate, so giving only -TJ still takes the template
                        // path, and TranslateTemplate then fails on an empty template path.
                        tAction.TemplateConfig = value;
                        SOLDERALogger.DEFAULT.Info("Template Config: " + tAction.TemplateConfig);
                        if (tAction.IsRunTemplate == false)
                            tAction.IsRunTemplate = true;
                        break;
                    }
                case "F":
                    {
                        tAction.OutputCfg = value;
                        SOLDERALogger.DEFAULT.Info("Output Cfg: " + tAction.OutputCfg);
                        break;
                    }
                case "TJ":
                    {
                        tAction.TemplateParameter = value;
                        // Template parameters are logged at Debug level, unlike the other values,
                        // which log at Info.
                        SOLDERALogger.DEFAULT.Debug("Template Parameter: " + tAction.TemplateParameter);
                        if (tAction.IsRunTemplate == false)
                            tAction.IsRunTemplate = true;
                        break;
                    }
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Handles output options. Most keys break out of the switch and mark the zip rule enabled.
        /// The two FNMS keys return early, so on their own they leave IsEnabled unchanged.
        /// </summary>
        private static bool InjectZipOutputRule(string name, string value, ZipOutputRule zipOutputRule)
        {
            switch (name)
            {
                case "F":
                    {
                        zipOutputRule.ZipOutputName = value;
                        SOLDERALogger.DEFAULT.Info("output File: " + zipOutputRule.ZipOutputName);
                        break;
                    }
                case "AP":
                    {
                        zipOutputRule.AppendFileNames = value;
                        SOLDERALogger.DEFAULT.Info("AppendFileNames: " + zipOutputRule.AppendFileNames);
                        break;
                    }
                case "CMP":
                    {
                        zipOutputRule.ZipOutputLabel = value;
                        SOLDERALogger.DEFAULT.Info("output Label: " + zipOutputRule.ZipOutputLabel);
                        break;
                    }
                case "OUTPUTFILEPATH":
                // O and OUTPUTFILEPATH are aliases for the output directory.
                case "O":
                    {
                        zipOutputRule.ZipOutputDirectory = value;
                        SOLDERALogger.DEFAULT.Info("output Directory: " + zipOutputRule.ZipOutputDirectory);
                        break;
                    }
                case "FNMSTENANTUID":
                    {
                        zipOutputRule.FNMSTenantUID = value;
                        SOLDERALogger.DEFAULT.Info("FNMSTenantUID: " + zipOutputRule.FNMSTenantUID);
                        return true;
                    }
                case "FNMSSTATUSID":
                    {
                        zipOutputRule.FNMSComplianceComputerStatusID = value;
                        SOLDERALogger.DEFAULT.Info("FNMSSTATUSID: " + zipOutputRule.FNMSComplianceComputerStatusID);
                        return true;
                    }
                default:
                    return false;
            }
            // Reached only by the keys that break, so F, AP, CMP and O enable the rule. Without
            // one of them, Invoke later forces a default directory.
            zipOutputRule.IsEnabled = true; return true;
        }

        /// <summary>
        /// X or XML sets the schema/config file path. RunCmd copies it to the extractor's XmlFile
        /// after injection.
        /// </summary>
        private static bool InjectSchemaRule(string name, string value, SchemaRule schemaRule)
        {
            switch (name)
            {
                case "XML":
                case "X":
                    {
                        schemaRule.SchemaFilePath = value;
                        SOLDERALogger.DEFAULT.Info("input Path: " + schemaRule.SchemaFilePath);
                        break;
                    }
                default:
                    return false;
            }
            schemaRule.IsEnabled = true; return true;
        }

        /// <summary>
        /// Database connection options. Any recognised key enables the login, and RunCmd then
        /// copies that flag to DBAction.IsEnabled.
        /// </summary>
        private static bool InjectDatabaseLogin(string name, string value, DatabaseLogin databaseLogin)
        {
            switch (name)
            {
                case "HOST":
                case "H":
                    {
                        databaseLogin.HostName = value;
                        SOLDERALogger.DEFAULT.Info("database login HostName: " + databaseLogin.HostName);
                        break;
                    }
                case "CATALOG":
                case "C":
                    {
                        databaseLogin.Catalog = value;
                        SOLDERALogger.DEFAULT.Info("database login Catalog: " + databaseLogin.Catalog);
                        break;
                    }
                case "SID":
                    {
                        // SID is stored in the Catalog field with a "SID=" prefix, so "-SID
                        // ora10g" gives Catalog "SID=ora10g". Whichever of C and SID comes later
                        // on the command line wins.
                        databaseLogin.Catalog = "SID="+value;
                        SOLDERALogger.DEFAULT.Info("database login Catalog: " + databaseLogin.Catalog);
                        break;
                    }
                case "USERID":
                case "U":
                    {
                        databaseLogin.LoginUserName = value;
                        SOLDERALogger.DEFAULT.Info("database login UserName: " + databaseLogin.LoginUserName);
                        break;
                    }
                case "PT":
                case "PORT":
                    {
                        databaseLogin.PortNumber = value;
                        SOLDERALogger.DEFAULT.Info("database login PortNumber: " + databaseLogin.PortNumber);
                        break;
                    }
                case "PASSWORD":
                case "P":
                    {
                        // The password is stored without being logged, unlike the other login
                        // fields.
                        databaseLogin.LoginPassword = value;
                        break;
                    }
                case "I":
                    {
                        // DatabaseUtil.GetBool converts the text; the result decides integrated
                        // login.
                        databaseLogin.IsIntegratedLogin = DatabaseUtil.GetBool(value);
                        SOLDERALogger.DEFAULT.Info("database login Integrated: " + databaseLogin.IsIntegratedLogin);
                        break;
                    }

                default:
                    return false;
            }
            databaseLogin.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// FTP options. Every recognised key, even a flag like RS, enables the FTP action, and that
        /// later triggers the connection test in RunCmd.
        /// </summary>
        private static bool InjectFTPAction(string name, string value, FTPAction fTPAction)
        {
            switch (name)
            {
                case "T":
                    {
                        // The comparison ignores case. Any other value sets neither flag but still
                        // enables the action; FTPTestConn then falls back to SFTP because FTP is
                        // not selected.
                        if ("ftp".Equals(value.ToLower()))
                        {
                            fTPAction.IsFTPSelected = true;
                        }
                        else if ("sftp".Equals(value.ToLower()))
                        {
                            fTPAction.IsSFTPSelected = true;
                        }
                        SOLDERALogger.DEFAULT.Info("ftp upload FTP: " + fTPAction.IsFTPSelected);
                        SOLDERALogger.DEFAULT.Info("ftp upload SFTP: " + fTPAction.IsSFTPSelected);
                        break;
                    }
                case "RS":
                    {
                        // RS is a flag: the value argument is ignored. It makes the run download
                        // results instead of extracting.
                        fTPAction.IsInvokeDownload = true;
                        SOLDERALogger.DEFAULT.Info("ftp invoke Download: " + fTPAction.IsInvokeDownload);
                        break;
                    }
                case "TU":
                    {
                        fTPAction.LoginUserName = value;
                        SOLDERALogger.DEFAULT.Info("ftp Login UserName: " + fTPAction.LoginUserName);
                        break;
                    }
                case "TP":
                    {
                        // The FTP password is stored without logging.
                        fTPAction.LoginPassword = value;
                        break;
                    }
                case "UZ":
                    {
                        fTPAction.IsDownloadInvokeUnzip = true;
                        SOLDERALogger.DEFAULT.Info("ftp download and Unzip: " + fTPAction.IsDownloadInvokeUnzip);
                        break;
                    }
                case "DEL":
                    {
                        fTPAction.IsDownloadDeleteSource = true;
                        SOLDERALogger.DEFAULT.Info("ftp download and Delete: " + fTPAction.IsDownloadDeleteSource);
                        break;
                    }
                default:
                    return false;
            }
            fTPAction.IsEnabled = true;
            return true;
        }

        #endregion InjectMethod
        #region BindBusiness
        /// <summary>
        /// Makes sure the registry subkey has a CompanyName value, and overwrites it with the -CMP
        /// label when one was given. A label set once stays in the registry and is reused by later
        /// runs that omit -CMP.
        /// </summary>
        private static void InitZipOutputRuleConfigForBind(ZipOutputRule zipOutputRule)
        {
            string tSubkeyName = @"Software\SOLDERA\Normalzie Extractor";
            if (!RegistryUtil.SubkeyExists(tSubkeyName))
            {
                // Creates the subkey with an empty CompanyName on first use, so the read in
                // BindZipOutputRuleFromConfig finds a value.
                RegistryUtil.SaveRegistry(tSubkeyName, "CompanyName", "");
            }

            if (!string.IsNullOrEmpty(zipOutputRule.ZipOutputLabel))
            {
                RegistryUtil.SaveRegistry(tSubkeyName, "CompanyName", zipOutputRule.ZipOutputLabel);
            }
            else
            {       
                 if (!RegistryUtil.SubkeyExists(tSubkeyName))
                 {
                     RegistryUtil.SaveRegistry(tSubkeyName, "CompanyName", "");
                 }
            }
        }

        /// <summary>
        /// Replaces the label with whatever the registry now holds. It must run after
        /// InitZipOutputRuleConfigForBind, which guarantees the value exists.
        /// </summary>
        private static void BindZipOutputRuleFromConfig(ZipOutputRule zipOutputRule)
        {
            string tSubkeyName = @"Software\SOLDERA\Normalzie Extractor";

            zipOutputRule.ZipOutputLabel = RegistryUtil.ReadRegistry(tSubkeyName, "CompanyName").ToString();
        }


        /// <summary>
        /// Standard extraction: persist and reload the company label, run the extractor with no
        /// sender or event args, then print the path it wrote.
        /// </summary>
        public static void InvokeExtractTaskStd(Extractor extractor)
        {
            InitZipOutputRuleConfigForBind(extractor.ZipOutputRule);
            BindZipOutputRuleFromConfig(extractor.ZipOutputRule);
            extractor.StartExtractor(null, null);
            Console.WriteLine(string.Format(Resource.OutputZipFileIs, extractor.ZipOutputRule.InvokeOutputPath));

        }

        /// <summary>
        /// Downloads one remote file into the output directory, then deletes it on the server if
        /// DEL was given. Either failure is logged as a warning and returns false. A failed delete
        /// therefore also stops the caller from unzipping a file that did download.
        /// </summary>
        private static bool InvokeFTPActionTask(string fileName, FTP ftpClient, FTPAction ftpAction, ZipOutputRule zipOutputRule)
        {
            try
            {
                Console.WriteLine(string.Format(Resource.DownloadFileIs, fileName));

                ftpClient.Download(zipOutputRule.ZipOutputDirectory, fileName);

            }
            catch { SOLDERALogger.DEFAULT.WarnFormat(Resource.FileNotDownloaded, fileName); return false; }
            try
            {
                if (ftpAction.IsDownloadDeleteSource)
                {
                    ftpClient.Delete(fileName);
                }
            }
            catch { SOLDERALogger.DEFAULT.WarnFormat(Resource.FileNotDeletedFromServer, fileName); return false; }
            return true;
        }

        /// <summary>
        /// Unzips a downloaded file into the output directory and then deletes the archive. The
        /// name is split on dots and rejoined without empty parts, so ".results.zip" becomes
        /// "results.zip" and "a..zip" becomes "a.zip". A name made only of dots gives an empty
        /// result and returns false. Each failure is logged and returns false; the caller ignores
        /// the result.
        /// </summary>
        private static bool UnzipDownloaded(string fileName, ZipOutputRule zipOutputRule)
        {
            const string extension = ".";
            var names = fileName.Split('.');
            string zipName = string.Join(extension, names.Where(part => !string.IsNullOrEmpty(part)));
            if (string.IsNullOrEmpty(zipName))
            {
                return false;
            }
            var zipPath = Path.Combine(zipOutputRule.ZipOutputDirectory, zipName);
            try
            {
                FastUnZip(zipPath, zipOutputRule.ZipOutputDirectory);
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error(string.Format(Resource.UnzipFailed, fileName), e);
                return false;
            }
            try
            {
                // The archive is deleted only after extraction succeeded, so a bad zip stays on
                // disk.
                File.Delete(zipPath);
            }
            catch (Exception e)
            {
                SOLDERALogger.DEFAULT.Error(string.Format(Resource.FileNotDeleted, fileName), e);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Downloads every file the server lists. It defaults the output directory to the current
        /// directory and creates it if missing, builds the client through the factory, logs in,
        /// connects, and handles each entry. It returns 0 on success and 2 when the client cannot
        /// be built or any step throws, closing the client in every case once it exists.
        /// </summary>
        private static int InvokeFTPActionTask(Func<FTP> factorFtpClient, FTPAction ftpAction, ZipOutputRule zipOutputRule)
        {
            if (string.IsNullOrEmpty(zipOutputRule.ZipOutputDirectory))
            {
                zipOutputRule.ZipOutputDirectory = Environment.CurrentDirectory;
            }
            if (!Directory.Exists(zipOutputRule.ZipOutputDirectory))
            {
                Directory.CreateDirectory(zipOutputRule.ZipOutputDirectory);
            }
            FTP ftpClient;
            try
            {
                ftpClient = factorFtpClient();
            }
            catch (NullReferenceException e)
            {
                SOLDERALogger.DEFAULT.Error(Resource.FTPInstanceInitFail, e);
                Console.WriteLine(Resource.TransportationConfigLoadFail);
                return 2;
            }
            // Login runs before Connect and outside the try, so an exception here skips the
            // finally and the client is not closed.
            ftpClient.Login(ftpAction.LoginUserName, ftpAction.LoginPassword);
            try
            {
                Console.WriteLine(Resource.DownloadingResults);
                ftpClient.Connect();

                var fileNames = ftpClient.GetFiles();


                foreach (string fileName in fileNames)
                {
                    // Skips empty names and the "." and ".." directory entries that some listings
                    // include.
                    if (!((string.IsNullOrEmpty(fileName)) || fileName.Equals(".") || fileName.Equals("..")))
                    {
                        if (InvokeFTPActionTask(fileName, ftpClient, ftpAction, zipOutputRule))
                        {
                            // Unzipping happens only when download and optional delete both
                            // succeeded.
                            if (ftpAction.IsDownloadInvokeUnzip)
                            {
                                UnzipDownloaded(fileName, zipOutputRule);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(" ");
                Console.WriteLine(ex.Message);
                SOLDERALogger.DEFAULT.Error(ex);
                // Frees the console before returning 2. RunCmd's DetachConsole frees it again
                // afterwards.
                ReleaseCMD();
                return 2;

            }
            finally
            {
                ftpClient.Close();
            }
            return 0;
        }

        #endregion BindBusiness

        #region UIBusiness

        /// <summary>
        /// Runs the extraction delegate and then, if it asks for it, the FTP download.
        /// extractorAction returns true to request the download and false when it has done the work
        /// itself, which ends with 0. Both FTP and SFTP run, in that order, when both were selected
        /// by repeating -T, and the first non-zero code is returned. Any exception gives 2.
        /// </summary>
        public static int Invoke(ExtractorTask extractorTask, Func<bool> extractorAction)
        {
            if (!extractorTask.ZipOutputRule.IsEnabled)
            {
                extractorTask.ZipOutputRule.IsEnabled = true; //force to write
                // With no output option given, the directory becomes the parent of the current
                // working directory. For example, C:\app\bin becomes C:\app\.
                extractorTask.ZipOutputRule.ZipOutputDirectory = Path.GetFullPath(@"..\");
                Console.WriteLine("new output path set to:" + extractorTask.ZipOutputRule.ZipOutputDirectory);
                SOLDERALogger.DEFAULT.Warn("new output path set to:" + extractorTask.ZipOutputRule.ZipOutputDirectory);
            }

            try
            {
                // Fails with 2 before any work when the chosen directory is missing. Only the FTP
                // path creates missing directories.
                if (extractorTask.ZipOutputRule.IsEnabled &&
                !Directory.Exists(extractorTask.ZipOutputRule.ZipOutputDirectory))
                {
                    Console.WriteLine(Resource.SepicifiedOutputNotExists);
                    SOLDERALogger.DEFAULT.Error(string.Format(Resource.SepicifiedOutputNotExists2, extractorTask.ZipOutputRule.ZipOutputDirectory));
                    return 2;
                }


                if (!extractorAction())
                {
                    return 0;
                }

                // One handler instance is shared by the FTP and SFTP clients.
                FTPEventHandler handler = new ExtractorConsoleFTPEventHandler();
                // The download needs both the FTP action and the zip rule enabled. The zip rule is
                // always enabled by this point because of the forced default above.
                if (extractorTask.FTPAction.IsEnabled && extractorTask.ZipOutputRule.IsEnabled)
                {
                    if (extractorTask.FTPAction.IsFTPSelected)
                    {
                        // The factory defers client creation so InvokeFTPActionTask can turn a
                        // failed construction into exit code 2.
                        Func<FTP> factorResultsFTPClient = () =>
                        {
                            Console.WriteLine(Resource.CheckingFTPServer);
                            ResultsFTPClient ftpClient = new ResultsFTPClient(new FTPClient());
                            ftpClient.SetHandler(handler);
                            return ftpClient;
                        };
                        int ftpRet = InvokeFTPActionTask(factorResultsFTPClient, extractorTask.FTPAction, extractorTask.ZipOutputRule);
                        if (ftpRet != 0)
                            return ftpRet;
                    }

                    if (extractorTask.FTPAction.IsSFTPSelected)
                    {
                        Func<FTP> factorResultsSFTPClient = () =>
                        {
                            Console.WriteLine(Resource.CheckingSFTPServer);
                            ResultsFTPClient ftpClient = new ResultsFTPClient(new SFTPClient());
                            ftpClient.SetHandler(handler);
                            return ftpClient;
                        };
                        int sftpRet = InvokeFTPActionTask(factorResultsSFTPClient, extractorTask.FTPAction, extractorTask.ZipOutputRule);
                        if (sftpRet != 0)
                            return sftpRet;
                    }

                    // Printed once after every selected transport has finished with 0.
                    Console.WriteLine(Resource.ResultsDownloaded);
                }

                return 0;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
                Console.WriteLine(ex.Message.ToString());
                return 2;
            }

        }
        #endregion UIBusiness

        #region CmdInter
        /// <summary>
        /// Attaches to the console of the launching process, so Console output of this Windows
        /// Forms application shows in that shell. Elsewhere it does nothing.
        /// </summary>
        public static void AttachConsole()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                AttachConsole(ATTACH_PARENT_PROCESS);
        }

        /// <summary>
        /// Frees the console and passes the code through, so callers can write return
        /// DetachConsole(code).
        /// </summary>
        public static int DetachConsole(int returnCode)
        {
            ReleaseCMD();
            return returnCode;
        }

        /// <summary>
        /// Creates an Extractor wired to the console progress handler, ex_ExtractorEventHandle.
        /// </summary>
        public static Extractor FactorExtractorStd()
        {
            Extractor extractor = new Extractor();
            extractor.ExtractorEventHandle += new ExtractorProgress(ex_ExtractorEventHandle);

            return extractor;
        }

        /// <summary>
        /// Command-line entry point; its steps are ordered. The extractor is created first so the
        /// task can share its ZipOutputRule, DatabaseLogin and FTPAction objects.
        /// DeepCopyEnableValue and the IsEnabled reset run before injection, and injection runs
        /// before the DB flag and XmlFile are copied. Each early exit prints usage and detaches
        /// with 1 or the failing code. A failure in the final stage is logged and rethrown without
        /// detaching.
        /// </summary>
        public static int RunCmd(string[] args)
        {
            #region Main
            Extractor extractor = FactorExtractorStd();

            AttachConsole();
            Console.WriteLine("");

            // The zip rule, login and FTP action are the extractor's own objects, so values
            // injected into the task reach the extractor directly. SchemaRule is new and its path
            // is copied by hand at XmlFile below.
            ExtractorTask extractorTask = new ExtractorTask()
                                     {
                                      ZipOutputRule = extractor.ZipOutputRule,
                                      SchemaRule = new SchemaRule(),
                                      DBAction = new DBAction(){ DatabaseLogin = extractor.DatabaseLogin },
                                      FTPAction =extractor.FTPAction
                                      
                                     };
            extractorTask.DeepCopyEnableValue();
            extractorTask.IsEnabled = true; //Change All default setting
            

            try
            {
                int injectExtractorTaskRes = InjectExtractorTask(args, extractorTask);
                if (injectExtractorTaskRes != 0)
                {
                    Usage();
                    return DetachConsole(injectExtractorTaskRes);
                }



                // The database action is enabled exactly when some database option was given.
                extractorTask.DBAction.IsEnabled = extractorTask.DBAction.DatabaseLogin.IsEnabled;
                extractor.XmlFile = extractorTask.SchemaRule.SchemaFilePath;
            }
            catch
            {
                Usage();
                return DetachConsole(1);
            }

            // Any FTP option triggers a connection test before any extraction or download work. A
            // failure exits with the test's code 2, or with 1 if the test threw.
            if (extractorTask.FTPAction.IsEnabled)
            {
                try
                {
                    SOLDERALogger.DEFAULT.InfoFormat("Start execute FTPTestConn method");
                    int ftpRetCode = FTPTestConn(extractorTask.FTPAction);
                    SOLDERALogger.DEFAULT.InfoFormat("FTPTestConn returnCode: [{0}]", ftpRetCode);

                    if (ftpRetCode != 0)
                    {
                        Usage();
                        return DetachConsole(ftpRetCode);
                    }
                }
                catch (Exception ex)
                {
                    SOLDERALogger.DEFAULT.Error("FTPTestConn error: ", ex);

                    Usage();
                    return DetachConsole(1);
                }
            }



            try
            {
                int result = 0;

                // Template mode, chosen by -TC or -TJ, skips extraction and FTP entirely.
                if (extractorTask.TemplateAction.IsRunTemplate)
                {

                    result = TranslateTemplate(args, extractorTask.TemplateAction);
                }
                else
                {
                    result = Invoke(extractorTask, () =>
                    {

                        // With -RS together with FTP options, extraction is skipped and Invoke
                        // goes on to download. Otherwise extraction runs here, and returning false
                        // ends Invoke with 0.
                        if (extractorTask.FTPAction.IsEnabled && extractorTask.FTPAction.IsInvokeDownload)
                        {
                            return true;
                        }
                        else
                        {
                            InvokeExtractTaskStd(extractor);
                            return false;
                        }
                    });
                }
                return DetachConsole(result);
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
                throw;
            }
            #endregion Main
        }

        #endregion CmdInter

        #region Template

        /// <summary>
        /// 读取模板节点中VM内容进行解析
        /// </summary>
        /// <param name="templateContext">模板文件的内容</param>
        /// <param name="templatePath">模板文件的路径</param>
        /// <returns></returns>
        private static string ParseTemplate(string templatePath, string templateContext)
        {
            //初始化并取得Velocity引擎
            VelocityEngine velocity = new VelocityEngine();
            //设置VelocityEngine属性
            if (!string.IsNullOrEmpty(templatePath))
            {
                // Points Velocity's file loader at the template's own folder, so templates it
                // includes are found relative to the template.
                string templateFolder = Path.GetDirectoryName(templatePath);
                velocity.SetProperty("file.resource.loader.path", templateFolder);// Volicoty加载模板的路径
            }
            velocity.Init(); // 初始化Velocity引擎，指定配置Properties  
            //取得velocity的上下文context
            VelocityContext context = new VelocityContext(); //输出流 
            StringWriter writer = new StringWriter();
            // These helper objects are visible inside the template as $CfgUtil, $DBUtil, $JsonUtil
            // and $XMLUtil.
            context.Put("CfgUtil", new CfgUtil());
            context.Put("DBUtil", new DBUtil());
            context.Put("JsonUtil", new JsonUtil());
            context.Put("XMLUtil", new XMLUtil());

            //模板内容
            velocity.Evaluate(context, writer, "Extractor Config", templateContext);
            // The rendered text is returned; the caller writes it to disk.
            return writer.ToString();
        }
        /// <summary>
        /// Overload with no template path, so no loader folder is set.
        /// </summary>
        private static string ParseTemplate(string templateContext)
        {
            return ParseTemplate("", templateContext);
        }


        /// <summary>
        /// Name is set to uppercase.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static DataItem ParseParameters(string[] args)
        {
            // Parses arguments the same way as InjectExtractorTask: each dash argument becomes an
            // upper-cased key whose value is the next argument, or empty when it is last.
            DataItem di = new DataItem();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                if (arg.StartsWith("-"))
                {
                    string name = arg.Substring(1).ToUpper();
                    string value = "";
                    if ((i + 1) < args.Length)
                    {
                        value = args[i + 1];
                    }
                    di.SetData(name, value);


                }
            }
            return di;
        }


        private static List<string> GetParameterOfCT(string templateContext)
        {
            List<string> list = new List<string>();

            string pattern = "\\@.*?\\@";

            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection mc = reg.Matches(templateContext);
            StringBuilder sb = new StringBuilder();

            DataItem di = new DataItem();
            foreach (Match m in mc)
            {
                // Trim removes only the outer @ characters of the match.
                string d = m.Value.Trim(new char[] { '@' });
                di.SetData(d, "");
            }
            return new List<string>(di.DataKeyToArray());
        }

        /// <summary>
        /// Turns the top-level properties of a JSON object into DataItem entries. Values go through
        /// ToString, so a string "true" gives true while a nested object gives its JSON text. Text
        /// that is not a JSON object makes JObject.Parse throw.
        /// </summary>
        private static DataItem ParseJsonToItem(string jsonContext)
        {
            DataItem di = new DataItem();

            Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(jsonContext);
            foreach (Newtonsoft.Json.Linq.JProperty p in obj.Properties())
            {
                di.SetData(p.Name, p.Value.ToString());
            }

            return di;
        }

        private static string ReplaceTemplateByPara(string templateContext, string paraJsonStr)
        {
            List<string> parameterList = GetParameterOfCT(templateContext);
            DataItem di = new DataItem();

            if (paraJsonStr.Length > 0)
            {

                di = ParseJsonToItem(paraJsonStr);
            }
            List<string> diffParameterList = new List<string>();
            foreach (string p in parameterList)
            {
                if (!di.ContainsKey(p))
                {
                    diffParameterList.Add(p);
                }

            }
            if (diffParameterList.Count > 0)
            {
                string parameters = string.Join(",", diffParameterList.ToArray());
                throw new Exception(string.Format("These parameter should be replace=[{0}]", parameters));
            }
            // Replacement walks the JSON keys, not the placeholders, and ignores case. A key with
            // no placeholder changes nothing.
            for (int i = 0; i < di.Count; i++)
            {
                templateContext = CommonUtil.IgnoreCaseReplace(templateContext, "@" + di[i].Key + "@", di[i].GetValue<string>());
            }
            return templateContext;

        }

        private static int TranslateTemplate(string[] args,TemplateAction templateAction)
        {
            // ReadTemplateFile
            string templatePath = templateAction.TemplateConfig;

            #region CheckFile
            if (!File.Exists(templatePath))
            {
                // A missing template throws rather than returning a code, so RunCmd logs it and
                // rethrows.
                throw new Exception(string.Format("Template doesn't exist, file=[{0}]", templatePath));
            }
            #endregion CheckFile

            FileInfo fi = new FileInfo(templatePath);
            DataItem di = ParseParameters(args);

            string templateText;
            using (StreamReader sr = new StreamReader(templatePath, System.Text.Encoding.UTF8))
            {
                templateText = sr.ReadToEnd();

                var tParameter = CommonUtil.GetObjTranNull<string>(templateAction.TemplateParameter);
                // @root_folder@ is replaced before ReplaceTemplateByPara collects placeholders, so
                // it never needs to appear in the JSON.
                templateText = CommonUtil.IgnoreCaseReplace(templateText, "@root_folder@", fi.Directory.FullName);
                templateText = ReplaceTemplateByPara(templateText, tParameter);

                // Parse VM
                if (File.Exists(templateAction.OutputCfg))
                {
                    // An existing output file is only warned about; the writer below overwrites
                    // it.
                    SOLDERALogger.DEFAULT.Warn(string.Format("File already exist and overwrite it, file=[{0}]", templateAction.OutputCfg));
                }

                string cfgText = ParseTemplate(templateAction.TemplateConfig,templateText);

                // Output
                SOLDERALogger.DEFAULT.InfoFormat("Output the config file={0}...", templateAction.OutputCfg);
                // Opened with append false, so the file is replaced. Encoding.UTF8 writes a
                // byte-order mark at the start.
                using (StreamWriter sw = new StreamWriter(templateAction.OutputCfg, false, Encoding.UTF8))
                {
                    sw.Write(cfgText);
                }

                Console.WriteLine(string.Format("The config has been exported successfully.[{0}]", templateAction.OutputCfg));
                return 0;
            }
        }

        #endregion Template


        #region Help

        /// <summary>
        /// Extracts every entry of the archive into the target folder, using SharpZipLib's FastZip
        /// with no file filter.
        /// </summary>
        private static void FastUnZip(string zipFile, string targetFolder)
        {
            FastZip fastZip = new FastZip();
            fastZip.ExtractZip(zipFile, targetFolder, null);
        }

        /// <summary>
        /// Frees the console only on Windows NT platforms, matching AttachConsole.
        /// </summary>
        private static void ReleaseCMD()
        {
            // kernel32 exists on Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                FreeConsole();
        }

        /// <summary>
        /// Progress callback for the extractor. During FTP upload it draws a bar from TotalCount,
        /// read as a percentage, and moves to a new line when the transfer completes. In every
        /// other state it prints and logs the status text built by ExtractorMessage.
        /// </summary>
        private static void ex_ExtractorEventHandle(ExtractorActionEventArgs e)
        {
            ExtractorState state = e.ActionState;
            if (state == ExtractorState.FTPUploading)
            {
                int progress = e.TotalCount;
                // One bar cell per three percent: 60% gives 20, so cells 0 through 20 are drawn,
                // 21 cells in all.
                int totalCount = progress / 3;
                if (e.FTPEvent.Progress < e.FTPEvent.Size)
                {
                    for (int i = 0; i <= totalCount; i++)
                    {
                        Console.CursorLeft = i;
                        Console.BackgroundColor = ConsoleColor.Gray;
                        Console.Write(' ');
                    }
                    Console.BackgroundColor = ConsoleColor.Black;
                    // The percentage is printed at a fixed column 40, to the right of the widest
                    // bar, which is 34 cells at 100%.
                    Console.CursorLeft = 40;
                    Console.Write("[" + progress + "%]");
                }
                // The finishing newline is written only when Progress equals Size exactly.
                if (e.FTPEvent.Progress == e.FTPEvent.Size)
                {
                    Console.WriteLine(" ");
                }
                return;
            }
            else
            {
                var message = ExtractorMessage.Process(e);
                SOLDERALogger.DEFAULT.Info(message.Status);
                Console.WriteLine(message.Status);
            }
        }


        /// <summary>
        /// Prints the version, description, option table and examples. RunCmd shows it on every
        /// argument or connection failure.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine(string.Format(Resource.ExtractorCopyright, Application.ProductVersion));
            Console.WriteLine("");

            Console.WriteLine("DESCRIPTION:");
            Console.WriteLine(Resource.ExtractorDescription);
            Console.WriteLine("");

            Console.WriteLine("USAGE:");
            Console.WriteLine("    Extractor <option1> <option2> ...");
            Console.WriteLine("");

            Console.WriteLine("Options:");
            Console.WriteLine("      [-X]  <Xml Config file full path>         ; C:\\torsatra.extractor.config");
            Console.WriteLine("      [-O]  <Output file path>                  ; C:\\test");
            Console.WriteLine("      [-F]  <Output file name>                  ; SOLDERA.zip");
            Console.WriteLine("      [-H]  <Database host name>                ; 192.168.8.8");
            Console.WriteLine("      [-PT] <Database port>                     ; 1433");
            Console.WriteLine("      [-C]  <Database Catalog name>             ; SMS_EUR");
            Console.WriteLine("      [-SID]<Oracle Database SID name>          ; ora10g");
            Console.WriteLine("      [-CMP]<Company Name>                      ; SOLDERA");
            Console.WriteLine("      [-U]  <Database user name>                ; user");
            Console.WriteLine("      [-P]  <Database user password>            ; password");
            Console.WriteLine("      [-I]  <Database Windows Authentication>   ; true or false");
            Console.WriteLine("      [-RS] <Result Data>                       ;");
            Console.WriteLine("      [-UZ] <Extract Results Data>              ;");
            Console.WriteLine("      [-DEL]<Delete files on remote server>     ;");
            Console.WriteLine("      [-T]  <FTP Transport Available>           ; FTP|SFTP");
            Console.WriteLine("      [-TU] <FTP Username>                      ; root");
            Console.WriteLine("      [-TP] <FTP Password>                      ; root");
            Console.WriteLine("      [-TC] <Template of Config>                ; c:\\source\\trail.extractor.template.vm");
            Console.WriteLine("      [-TJ] <Template Json parameter>           ; \"{\\\"is_trial\\\":\\\"true\\\"}\"");
            Console.WriteLine("      [-AP] <Append files in the Output zip>    ; c:\\SqlSvr.loader.config;c:\\Ora.loader.config");
            Console.WriteLine("      [-FNMSTenantUID]  <TenantUID>             ; 123455678");
            Console.WriteLine("      [-FNMSSTATUSID]   <fnmsStatusId>          ; a list like -1,1,2,3,4 or NULL,Active,Ignored,Dummy,Archived");
            Console.WriteLine("      [-?]  <Help>                              ; Help");
            Console.WriteLine("");
            Console.WriteLine("Example:");
            Console.WriteLine("    Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password -FNMSTenantUID 123455678 -FNMSSTATUSID 1");
            Console.WriteLine("or  Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password -FNMSTenantUID 123455678 -FNMSSTATUSID Active");
            Console.WriteLine("or  Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password -FNMSTenantUID 123455678 -FNMSSTATUSID Active,Ignored");
            Console.WriteLine("or  Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password -FNMSTenantUID 123455678 -FNMSSTATUSID 1,2,3,4");
            Console.WriteLine("    Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password");
            Console.WriteLine("    Extractor -X C:\\oracle.extractor.config -O \\test -H 192.168.8.8 -PT 1521 -SID ora10g -U user -P password");
            Console.WriteLine("    Extractor -X C:\\oracle.extractor.config -O \\test -H 192.168.8.8 -PT 1521 -C ora10g -U user -P password -AP \"c:\\SqlSvr.loader.config\"");
            Console.WriteLine("or  Extractor -X C:\\sms2.extractor.config -O \\test -H 192.168.8.8 -PT 1433 -C SMS_EUR -U user -P password -T FTP -TU ftpuser -TP 123");
            Console.WriteLine("    Extractor -RS -O C:\\test -T FTP -TU test -TP 123");
            Console.WriteLine("or  Extractor -RS -UZ -O C:\\test -T FTP -TU test -TP 123");
            Console.WriteLine("    Extractor  -TC  c:\\source\\trail.extractor.template.vm -F c:\\output\\trail.extractor.config -TJ \"{\\\"is_trial\\\":\\\"true\\\"}\"");
            Console.WriteLine("");
        }
        #endregion Help

        #region SupportmentForInvocation

        /// <summary>
        /// Checks the FTP connection before any work: it builds an FTP client when FTP was selected
        /// and an SFTP client otherwise, logs in and runs a test. Returns 0 when the test passes,
        /// or 2 after printing and logging the test message.
        /// </summary>
        private static int FTPTestConn(FTPAction ftpAction)
        {
            FTP ftpClient = null;
            FTPEventHandler handler = new ExtractorConsoleFTPEventHandler();

            if (ftpAction.IsFTPSelected)
            {

                ftpClient = new ResultsFTPClient(new FTPClient());
            }
            else
            {
                ftpClient = new ResultsFTPClient(new SFTPClient());
            }
            ftpClient.SetHandler(handler);
            ftpClient.Login(ftpAction.LoginUserName, ftpAction.LoginPassword);
            string testMsg;
            // The out parameter carries the failure text that goes into the error message.
            if(ftpClient.TestWithMessage(out testMsg))
            {
                SOLDERALogger.DEFAULT.InfoFormat("The FTP/SFTP can connect.");
                Console.WriteLine("The FTP/SFTP can connect.");
                return 0;
            }
            else
            {
                SOLDERALogger.DEFAULT.ErrorFormat("The FTP/SFTP can't connect. [{0}]", testMsg);
                Console.WriteLine("The FTP/SFTP can't connect. [{0}]", testMsg);
                return 2;
            }

        }

        #endregion SupportmentForInvocation
    }
}
