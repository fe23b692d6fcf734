/*
 * Runs an extraction from the console, driven by an XML task file whose path is the first
 * argument. The file is deserialized into an ExtractorTask. Its zip rule, FTP action, database
 * login and schema path are then copied onto a standard extractor task. A work delegate checks the
 * Tanium, XSF, RESTful API, ILMT API and database sections in that fixed order and runs each
 * enabled one against the same schema file and zip output path. After each of the first four, it
 * calls the upload action when FTP is enabled. The delegate runs inside ExtractorConsole.Invoke,
 * and the int from DetachConsole is what RunCmd returns.
 */
using System;
using System.IO;
using soldera.Extractor.DTO;
using SOLDERA.API.ILMT;
using SOLDERA.Common.API;

namespace soldera.Extractor
{
    public static class ExtractorConsoleViaConfigFile
    {
        public static int RunCmd(string[] args)
        {
            // The console is attached before the first write, so this output and all later
            // progress text have somewhere to go.
            ExtractorConsole.AttachConsole ();
            Console.WriteLine ();

            var deserializer = new System.Xml.Serialization.XmlSerializer ( typeof ( ExtractorTask ) );
            ExtractorTask task;
            // args[0] must exist: with no argument this throws IndexOutOfRangeException. A
            // malformed file makes XmlSerializer throw InvalidOperationException. Both happen
            // before any section runs.
            using ( var reader = File.OpenText ( args [ 0 ] ) ) { task = ( ExtractorTask ) deserializer.Deserialize ( reader ); }

            // The standard task is prepared even when DBAction is disabled, because every upload
            // call below goes through it.
            var stdExtractorTask = ExtractorConsole.FactorExtractorStd();
            stdExtractorTask.ZipOutputRule = task.ZipOutputRule;
            stdExtractorTask.FTPAction = task.FTPAction; //preset
            // DBAction, FTPAction, ZipOutputRule and SchemaRule are read before any IsEnabled
            // check, so these objects must exist even for a run that only uses other sections.
            stdExtractorTask.DatabaseLogin = task.DBAction.DatabaseLogin; //preset
            stdExtractorTask.XmlFile = task.SchemaRule.SchemaFilePath; //preset

            // Sections run strictly one after another, and the delegate returns true whenever it
            // finishes. An exception in any step skips every later section and leaves the
            // delegate.
            Func<bool> work = () =>
                {
                    //tanium
                    if (task.TaniumAction.IsEnabled)
                    {
                        // Progress events are echoed with Console.Write as their ObjectName only,
                        // so the start and end messages carry their own leading line breaks.
                        var normWindowsProgress = new ExtractorProgress(e => { var id = e.ObjectName; var resultStatus = e.ActionState; Console.Write(id); });
                        var jsonExtractor = new Tanium.JsonExtractor();
                        jsonExtractor.ExtractorEventHandle += normWindowsProgress;
                        jsonExtractor.PopupMessage = message => Console.Write("\r\n" + message);

                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nTanium task started",ExtractorState.Started));
                        // Tanium reads its JSON input from the section's InputFolder and writes to
                        // the zip rule's output path.
                        jsonExtractor.InvokeTask(task.TaniumAction.InputFolder, task.SchemaRule.SchemaFilePath,
                                                 task.ZipOutputRule.InvokeOutputPath);
                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nTanium task ended",ExtractorState.Finished));

                        //upload
                        if (task.FTPAction.IsEnabled)
                        {
                            // ExposeUploadAction returns a delegate that is invoked at once. With
                            // several sections enabled and FTP on, an upload happens after each
                            // one, so a single run can upload up to four times.
                            stdExtractorTask.ExposeUploadAction()();
                        }
                    }

                    //xsf
                    if (task.XSFAction.IsEnabled)
                    {
                        var normWindowsProgress = new ExtractorProgress(e => { var id = e.ObjectName; var resultStatus = e.ActionState; Console.WriteLine(id); });
                        var extractor = new HPUDXSF.TORLENOExtractor();
                        extractor.ExtractorEventHandle += normWindowsProgress;

                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nHPUDXSF task started",ExtractorState.Started));
                        // The XSF DTO is built at this call, so a missing or non-numeric BatchSize
                        // throws here and stops the remaining sections.
                        extractor.InvokeTask(task.SchemaRule.SchemaFilePath,
                                             task.XSFAction.FactorAPITaskDTO(),
                                             task.ZipOutputRule.InvokeOutputPath, extractor);
                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nHPUDXSF task ended",ExtractorState.Started));

                        //upload
                        if (task.FTPAction.IsEnabled)
                        {
                            stdExtractorTask.ExposeUploadAction()();
                        }
                    }

                    //restfulapi
                    if (task.RESTfulAPIAction.IsEnabled)
                    {
                        var normWindowsProgress = new ExtractorProgress(e => { var id = e.ObjectName; var resultStatus = e.ActionState; Console.WriteLine(id); });
                        var extractor = new RESTfulAPITask.RESTfulAPIExtractor();
                        extractor.ExtractorEventHandle += normWindowsProgress;

                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nRESTfulAPI task started",ExtractorState.Started));
                        // This token source belongs to this call alone, and nothing in this method
                        // cancels it.
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        extractor.InvokeStreamTask(task.SchemaRule.SchemaFilePath,
                                                   task.RESTfulAPIAction.FactorAPITaskDTO(),
                                                   task.ZipOutputRule.InvokeOutputPath, cancellationTokenSource);
                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nRESTfulAPI task ended",ExtractorState.Started));

                        //upload
                        if (task.FTPAction.IsEnabled)
                        {
                            stdExtractorTask.ExposeUploadAction()();
                        }
                    }

                    //ILMTRESTfulAPIAction
                    if (task.ILMTRESTfulAPIAction.IsEnabled)
                    {
                        var normWindowsProgress = new ExtractorProgress(e => { var id = e.ObjectName; var resultStatus = e.ActionState; Console.WriteLine(id); });
                        var extractor = new RESTfulAPITask.RESTfulAPIExtractor();
                        extractor.ExtractorEventHandle += normWindowsProgress;

                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nILMTRESTfulAPI task started",ExtractorState.Started));
                        // The DTO is built once and shared by the connection test and the task, so
                        // both use the same decoded credentials.
                        var aPITaskDTO = task.ILMTRESTfulAPIAction.FactorAPITaskDTO();
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        // TestILMTConnection runs as an argument, so the connection is tested
                        // before InvokeILMTTask starts, and its result is passed into the task.
                        extractor.InvokeILMTTask(task.SchemaRule.SchemaFilePath,
                                                   aPITaskDTO
                                                   ,HelperClient.TestILMTConnection(task.SchemaRule.SchemaFilePath, aPITaskDTO)
                                                   ,task.ZipOutputRule.InvokeOutputPath, cancellationTokenSource);
                        normWindowsProgress.Invoke(new ExtractorActionEventArgs("\r\nILMTRESTfulAPI task ended",ExtractorState.Started));

                        //upload
                        if (task.FTPAction.IsEnabled)
                        {
                            stdExtractorTask.ExposeUploadAction()();
                        }
                    }

                    //db
                    if (task.DBAction.IsEnabled)
                    {
                        // The database step runs last, using the preset standard task. No separate
                        // upload call follows it in this method.
                        ExtractorConsole.InvokeExtractTaskStd(stdExtractorTask);
                    }

                    return true;
                };

            return ExtractorConsole.DetachConsole(ExtractorConsole.Invoke(task, work));
        }
    }
}
