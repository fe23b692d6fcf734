/*
 * Carries progress reports of an extraction and turns them into log text. Every constructor chains
 * to the four-argument one, filling unset parts with a null object name, the Started state, a
 * count of 0 and zero elapsed time. ExtractorMessage.Process picks a localized text by state and
 * adds the object name, the count or the duration.
 */
using System;
using torsatra.Common.Util;
using soldera.Extractor.I18N;

namespace soldera.Extractor
{
    /// <summary>
    /// One progress report of an extraction: the object it concerns (table type, file or message
    /// text), the stage reached, a row count or upload percent, and the time the stage took.
    /// </summary>
    public class ExtractorActionEventArgs : EventArgs
    {
        public string ObjectName { get; set; }
        public ExtractorState ActionState { get; set; }
        public int TotalCount { get; set; }
        public TimeSpan Elapsed { get; set; }
        /// <summary>
        /// Set only on FTPUploading reports.
        /// </summary>
        public FTPEvent FTPEvent { get; set; }

        /// <summary>
        /// A bare report is a Started report with no object, which Process shows as the connecting
        /// message.
        /// </summary>
        public ExtractorActionEventArgs() : this(null, ExtractorState.Started) { }

        public ExtractorActionEventArgs(string objectName, ExtractorState actionState) : this(objectName, actionState, 0) { }

        public ExtractorActionEventArgs(string objectName, ExtractorState actionState, int totalCount) : this(objectName, actionState, totalCount, TimeSpan.Zero) { }

        public ExtractorActionEventArgs(string objectName, ExtractorState actionState, TimeSpan elapsed) : this(objectName, actionState, 0, elapsed) { }

        public ExtractorActionEventArgs(ExtractorState actionState, TimeSpan elapsed) : this(null, actionState, 0, elapsed) { }

        public ExtractorActionEventArgs(string objectName, ExtractorState actionState, int totalCount, TimeSpan elapsed)
        {
            ObjectName = objectName;
            ActionState = actionState;
            TotalCount = totalCount;
            Elapsed = elapsed;
        }
    }

    /// <summary>
    /// Turns a progress report into the line shown to the user.
    /// </summary>
    public class ExtractorMessage
    {
        public string Status { get; private set; }

        public static ExtractorMessage Process(ExtractorActionEventArgs e)
        {
            // A null name becomes empty text in every message; only the Started case looks at the
            // raw value to tell whether one was given.
            string name = e.ObjectName ?? "";
            // Fractions are cut off: 1.7 ms becomes 1.
            long ms = (long)e.Elapsed.TotalMilliseconds;
            string status;
            switch (e.ActionState)
            {
                case ExtractorState.Started:
                    status = e.ObjectName ?? Resource.ConnectingToDatabase;
                    break;
                case ExtractorState.ExportStarted:
                    status = Resource.BeginExportAction + " " + name;
                    break;
                case ExtractorState.Exporting:
                    // A table type Orders with TotalCount 1200 reads as the name, the row-count
                    // text and 1200.
                    status = name + " " + Resource.NumberOfRowExported + " " + e.TotalCount;
                    break;
                case ExtractorState.ExportFinished:
                    // ScriptExecute gets the row text as format argument 0 and the whole
                    // milliseconds as argument 1.
                    status = string.Format(Resource.ScriptExecute, name + " " + Resource.NumberOfRowExported + " " + e.TotalCount, ms);
                    break;
                case ExtractorState.CompressStarted:
                    status = Resource.Compressing + " " + name;
                    break;
                case ExtractorState.Compressing:
                    status = Resource.CompressingExportedFile + " " + name;
                    break;
                case ExtractorState.CompressFinished:
                    status = string.Format(Resource.ScriptExecute, name, ms);
                    break;
                case ExtractorState.Finished:
                    // The elapsed time appears twice: in the constant format, such as
                    // 00:01:05.5000000, and as 65500 milliseconds.
                    status = string.Format(Resource.ExtractionCompletedWithDuration, e.Elapsed.ToString("c"), ms);
                    break;
                case ExtractorState.Fault:
                    status = Resource.UnexpectedError + " " + name;
                    break;
                case ExtractorState.FTPBegin:
                    status = Resource.FileUploading + " " + name;
                    break;
                case ExtractorState.FTPEnd:
                    status = Resource.FileUploaded + " " + name;
                    break;
                case ExtractorState.FTPUploading:
                    // Here TotalCount holds the upload percent, so 42 shows as [42%].
                    status = "[" + e.TotalCount + "%]";
                    break;
                default:
                    // States without a case show only the object name.
                    status = name;
                    break;
            }
            return new ExtractorMessage { Status = status };
        }
    }
}
