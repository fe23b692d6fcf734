/*
 * Runs a caller-supplied read with retries and holds the retry settings that drive it, each stored
 * as a nullable field behind a property that falls back to a fixed default when SessionManager's
 * GetValue yields null. TryReadResult loops until the read succeeds or a limit ends it. An
 * exception carrying a RetryStateException is waited out at CheckTimeSpan until CheckTimedout has
 * elapsed. Any other exception whose text matches an ExceptionFilters entry is retried at
 * RetryTimeSpan up to RetryTimes, and anything else is wrapped and rethrown. Settings are read
 * from an AppSettingsSection, keyed by configPrefix, in the constructor or in sessions from
 * CreateOpenSession and CreateNewSession, and both always share the parent's ExceptionFilters
 * list.
 */
using SOLDERA.Common.API.ConfigItem;
using SOLDERALog;
using System.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SOLDERA.Common.API.ConfigItem
{
    public class RetryHandling : SessionManager
    {
        /// <summary>
        /// Null means unset; each property getter substitutes its own default, e.g. RetryTimes
        /// reads as 15 while retryTimes is null.
        /// </summary>
        private TimeSpan? retryTimeSpan = null;
        private int? retryTimes = null;
        private TimeSpan? checkTimedout = null;
        private TimeSpan? checkTimeSpan = null;
        private TimeSpan? repeatLogTimeSpan = null;
        private int? retryNewAccessTokenCount = null;
        private bool? readResultAllRetriesOff = null;
        private DataScopeLevel? dropDataOnErrorScopeLevel = null;
        /// <summary>
        /// Always returns the single APILog wrapper built in the constructor, which prefixes
        /// messages with "[RetryHandler] ".
        /// </summary>
        private Func<IBDNALog> log;
        /// <summary>
        /// Prepended to every key ReadConfig looks up except the drop-data scope key, and passed on
        /// to sessions.
        /// </summary>
        private string configPrefix;
        private string configFile;

        /// <summary>
        /// Substrings matched case-insensitively against the full exception text; a match makes a
        /// failure retryable. The four-argument constructor starts it with HttpRequestException,
        /// and config replaces rather than extends it.
        /// </summary>
        public List<string> ExceptionFilters { get; set; }

        /// <summary>
        /// Returns readResult's value, retrying failures until one succeeds or a limit is hit.
        /// getResponseStatus pulls a status text from a RetryStateException's ActionResponse,
        /// checkTimedoutConfig overrides CheckTimedout, and printedSuccess is appended to message
        /// on success.
        /// </summary>
        public T TryReadResult<T>(Func<T> readResult, string title, string message, Action<ProgressMsg> logProgress, Func<object,string> getResponseStatus, TimeSpan? checkTimedoutConfig = null, string printedSuccess = null)
        {
            // With retries off the reader runs once with no logging, and any exception goes
            // straight to the caller.
            if (ReadResultAllRetriesOff)
            {
                return readResult();
            }
            log().Debug($"[ReadResult] {message} started.");

            logProgress = logProgress ?? ( _ =>  log().Debug(_.ProgressMessage));
            checkTimedoutConfig = checkTimedoutConfig ?? CheckTimedout;
            // Limits and intervals are read once here, so changing the properties mid-loop does
            // not affect this call.
            var genericErrorRetryTimes = RetryTimes;
            var checkTimeSpan = CheckTimeSpan;
            var retryTimeSpan = RetryTimeSpan;
            getResponseStatus = getResponseStatus ?? (response => (string)null);
            printedSuccess = printedSuccess ?? "success";
            // Measures the whole call including sleeps, so the timeout counts total time, not a
            // single attempt.
            var swOperate = new Stopwatch();
            swOperate.Start();
            var genericErrorCounter = 0;
            var retryForErrors = false;
            var checkRetryTimesForGenericErrors = false;
            Exception lastGenericError = null;
            var retryForNewStates = false;
            // Wraps every attempt: on success it clears the generic error count and posts the
            // success progress. Given a throwing delegate it rethrows before any of that runs,
            // which is how the limit checks below end the loop with an exception.
            Func<Func<T>, T> doReadResult =
                checkResult =>
                {
                    var result = checkResult();
                    if (checkRetryTimesForGenericErrors)
                    {
                        log().Debug($"[ReadResult] {message}. genericErrorCounter is {genericErrorCounter} and reset to 0 as result read success.");
                        lastGenericError = null;
                        genericErrorCounter = 0;
                    }

                    if (swOperate.IsRunning) swOperate.Stop();
                    logProgress(new ProgressMsg() {LoggerLevel =  title, ProgressMessage = message + " " + printedSuccess});
                    return result;
                };

            T retVal;
            while (true)
            {
                // The timeout applies only once a RetryStateException has been seen, and
                // retryForErrors is never cleared afterwards. With the defaults (15-minute limit,
                // 1-minute waits) the call gives up after roughly 15 waits.
                if (retryForErrors)
                {
                    if (checkTimedoutConfig <= swOperate.Elapsed.Duration())
                    {
                        return doReadResult(() => { throw new Exception($"{message}. " + $"operation timedout checked: {checkTimedoutConfig.Value.TotalMinutes} minutes"); });
                    }
                }

                // Counts consecutive filter-matched errors, since a success or a
                // RetryStateException resets the counter. With RetryTimes 15, the 15th matched
                // failure is followed by its wait, and then the call throws with that failure as
                // inner exception.
                if (checkRetryTimesForGenericErrors && genericErrorRetryTimes <= genericErrorCounter)
                {
                    return doReadResult(() => { throw new Exception($"{message}. " + $"operation retry count checked: {genericErrorRetryTimes}." , lastGenericError); });
                }

                var lastProgressStatus = "not expected";
                // Declared inside the loop so a per-exception RetryHandling override affects only
                // the wait after this attempt.
                RetryHandling retryHandling = null;
                try
                {
                    retVal = doReadResult(readResult);
                    break;
                }
                catch (Exception ex)
                {
                    log().Debug($"[ReadResult] {message}. in errors", ex);
                    RetryStateException re = null;
                    // The predicate stores the matching RetryStateException in re as a side
                    // effect, so re is non-null whenever this branch runs.
                    if (UserException.AnyInStack(i => i is RetryStateException && (re = (RetryStateException)i) != null, ex))
                    {
                        // Both flags stay set for the rest of the call: later attempts, even ones
                        // failing with filter-matched errors, are timed against the timeout and
                        // waited at CheckTimeSpan.
                        retryForErrors = true;
                        retryForNewStates = true;
                        if (re.RetryHandling != null)
                            retryHandling = re.RetryHandling;
                        var actionResponse = re.ActionResponse;
                        if (actionResponse != null)
                        {
                            var responseStatus = getResponseStatus(actionResponse);
                            if (!string.IsNullOrEmpty(responseStatus))
                                lastProgressStatus = responseStatus;
                        }

                        if (checkRetryTimesForGenericErrors)
                        {
                            log().Debug($"[ReadResult] {message}. genericErrorCounter is {genericErrorCounter} and reset to 0 as it is handled with RetryStateException.");
                            lastGenericError = null;
                            genericErrorCounter = 0;
                        }
                    }
                    else
                    {
                        // ToString includes type, message, stack and inner exceptions, so a filter
                        // such as HttpRequestException still matches when that exception is
                        // wrapped.
                        var catchedList = ExceptionFilters.Where(i => ex.ToString().ToUpper().Contains(i.ToUpper()))
                            .ToArray();
                        if (catchedList.Length > 0)
                        {
                            log().Debug(
                                $"[ReadResult] {message}. exception in [filter list] catch(ed) from message. "
                                + $"\r\n[catch list]={Log.SecureMessage(catchedList)}. "
                                + $"\r\n[config list]={Log.SecureMessage(ExceptionFilters)}. "
                                + $"\r\nwill try again later.",
                                ex);
                            // From here on the retry count limit is checked at the top of every
                            // loop pass.
                            checkRetryTimesForGenericErrors = true;
                            lastGenericError = ex;
                            genericErrorCounter += 1;
                        }
                        else
                        {
                            // An unmatched exception stops retrying at once, with the original
                            // kept as the inner exception.
                            throw new Exception($"{message}. exception in [filter list] not catch(ed) from message: "
                                + $"\r\n[catch list]={Log.SecureMessage(catchedList)}. "
                                + $"\r\n[config list]={Log.SecureMessage(ExceptionFilters)}."
                                , ex);
                        }
                    }
                }

                // Posts a status line after every failed attempt once a RetryStateException has
                // occurred; the status stays "not expected" unless this attempt's response
                // supplied one.
                if (retryForNewStates)
                {
                    logProgress(new ProgressMsg
                    {
                        LoggerLevel = title,
                        IsPostAlternativeProgress = true,
                        ProgressMessage = $"{message}. " + string.Format("in status of {0}, continue the progress after {1} seconds.", lastProgressStatus,
                            retryHandling == null ? checkTimeSpan.TotalSeconds : retryHandling.CheckTimeSpan.TotalSeconds),
                    });
                }

                if (retryForErrors)
                {
                    log().Debug($"[ReadResult] {message}. sleep for {checkTimeSpan} then try again.");
                    System.Threading.Thread.Sleep(retryHandling == null ? checkTimeSpan : retryHandling.CheckTimeSpan);
                }
                else
                {
                    // Reached only for filter-matched errors before any RetryStateException,
                    // because an unmatched error has already thrown.
                    if (checkRetryTimesForGenericErrors)
                    {
                        log().Debug($"[ReadResult] {message}. sleep for {retryTimeSpan} then try again.");
                        System.Threading.Thread.Sleep(retryHandling == null ? retryTimeSpan : retryHandling.RetryTimeSpan);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Wait between filter-matched retries; one minute while unset.
        /// </summary>
        public TimeSpan RetryTimeSpan
        {
            get { return GetValue(_ => ((RetryHandling) _).retryTimeSpan) ?? TimeSpan.FromMinutes(1) ; }
            set { SetValue(_ => ((RetryHandling)_).retryTimeSpan = value); }
        }

        /// <summary>
        /// Maximum filter-matched failures per call; 15 while unset.
        /// </summary>
        public int RetryTimes
        {
            get { return GetValue(_ => ((RetryHandling)_).retryTimes) ?? 15; }
            set { SetValue(_ => ((RetryHandling)_).retryTimes = value); }
        }

        /// <summary>
        /// Total time allowed once state retries begin; 15 minutes while unset.
        /// </summary>
        public TimeSpan CheckTimedout
        {
            get { return GetValue(_ => ((RetryHandling)_).checkTimedout) ?? TimeSpan.FromMinutes(15); }
            set { SetValue(_ => ((RetryHandling)_).checkTimedout = value); }
        }

        /// <summary>
        /// Wait between state retries; one minute while unset, unless the RetryStateException
        /// carries its own RetryHandling.
        /// </summary>
        public TimeSpan CheckTimeSpan
        {
            get { return GetValue(_ => ((RetryHandling)_).checkTimeSpan) ?? TimeSpan.FromMinutes(1) ; }
            set { SetValue(_ => ((RetryHandling)_).checkTimeSpan = value); }
        }

        public TimeSpan RepeatLogTimeSpan
        {
            get { return GetValue(_ => ((RetryHandling)_).repeatLogTimeSpan) ?? TimeSpan.FromMinutes(5); }
            set { SetValue(_ => ((RetryHandling)_).repeatLogTimeSpan = value); }
        }

        public int RetryNewAccessTokenCount
        {
            get { return GetValue(_ => ((RetryHandling)_).retryNewAccessTokenCount) ?? -1; }
            set { SetValue(_ => (((RetryHandling)_).retryNewAccessTokenCount = value)); }
        }

        /// <summary>
        /// When true, TryReadResult makes a single unguarded attempt.
        /// </summary>
        public bool ReadResultAllRetriesOff
        {
            get { return GetValue(_ => (((RetryHandling)_).readResultAllRetriesOff)) ?? false; }
            set { SetValue(_ => (((RetryHandling)_).readResultAllRetriesOff = value)); }
        }

        public DataScopeLevel DropDataOnErrorScopeLevel
        {
            get { return GetValue(_ => (((RetryHandling)_).dropDataOnErrorScopeLevel)) ?? DataScopeLevel.None; }
            set { SetValue(_ => (((RetryHandling)_).dropDataOnErrorScopeLevel = value)); }
        }

        /// <summary>
        /// A null value yields a child with no settings read; an AppSettingsSection is read into
        /// the child; any other type throws NotSupportedException naming the value.
        /// </summary>
        protected override SessionManager CreateOpenSession(object value)
        {
            // The empty configFile means warnings from the child's ReadConfig name no file.
            var newOne = new RetryHandling((AppSettingsSection)null, configPrefix, "", log);
            if (value == null)
            {
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection) value;
                newOne.ReadConfig(appSettingsSection);
                // Runs after ReadConfig, so the parent's ExceptionFilters replace any filter list
                // the section supplied.
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            throw new NotSupportedException((value ?? "").ToString());
        }

        protected override SessionManager CreateNewSession(object value)
        {
            // Built and filled exactly as in CreateOpenSession.
            var newOne = new RetryHandling((AppSettingsSection)null, configPrefix, "", log);
            if (value == null)
            {
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            if (value is AppSettingsSection)
            {
                var appSettingsSection = (AppSettingsSection)value;
                newOne.ReadConfig(appSettingsSection);
                AttachUnmanagedItems(newOne);
                return newOne;
            }
            throw new NotSupportedException((value ?? "").ToString());
        }

        private void AttachUnmanagedItems(RetryHandling config)
        {
            // Assigns the same list instance, so filters added through a session also appear in
            // the parent and in sibling sessions.
            config.ExceptionFilters = ExceptionFilters;
        }

        public RetryHandling(Func<IBDNALog> log)
        {
            {
                // log is invoked only here; every later this.log call returns this wrapper.
                var _log = new APILog(log()) { PrintLogName = "[RetryHandler] " };
                this.log = () => _log;
            }
            ExceptionFilters = new List<string>();
        }

        public RetryHandling(AppSettingsSection appSettingsSection, string configPrefix, string configFile, Func<IBDNALog> log)
            :this(log)
        {
            this.configPrefix = configPrefix;
            this.configFile = configFile;

            ExceptionFilters.Add("HttpRequestException");

            // Parse app settings
            if (appSettingsSection != null)
            {
                ReadConfig(appSettingsSection);
            }
        }

        private void ReadConfig(AppSettingsSection appSettingsSection)
        {
            var tableKeyDropWhenErrors = ConfigBase.CONTEXT_TABLE_DropDataWhenErrors_ScopeLevel;
            // This key is not prefixed with configPrefix, and Enum.Parse throws on text that names
            // no DataScopeLevel member.
            if (appSettingsSection.Settings.AllKeys.Contains(tableKeyDropWhenErrors))
            {
                DropDataOnErrorScopeLevel =
                    (DataScopeLevel)
                        Enum.Parse(typeof (DataScopeLevel),
                            appSettingsSection.Settings[tableKeyDropWhenErrors].Value);
            }


            var keyExceptionFilters = configPrefix + @"RetryHandling_ExceptionFilters";
            if (appSettingsSection.Settings.AllKeys.Contains(keyExceptionFilters))
            {
                // One filter per line, split on Environment.NewLine with blank lines dropped and
                // entries trimmed; "Timeout" and "SocketException" on two lines give two filters,
                // and HttpRequestException stays only if listed.
                var strExceptionFilters =
                    (appSettingsSection.Settings[keyExceptionFilters].Value ?? "").Split(new string[]
                        {System.Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
                ExceptionFilters = strExceptionFilters.Select(i => i.Trim()).ToList();
            }

            var strRetryTimeSpan = configPrefix + @"RetryHandling_RetryTimeSpanFromSeconds";
            if (appSettingsSection.Settings.AllKeys.Contains(strRetryTimeSpan))
            {
                int retryTimeSpanValue;
                // The value is whole seconds, e.g. 90 gives a 1.5-minute wait; bad text keeps the
                // current value and logs a warning naming the key and file.
                if (int.TryParse(appSettingsSection.Settings[strRetryTimeSpan].Value, out retryTimeSpanValue))
                {
                    RetryTimeSpan = new TimeSpan(0, 0, retryTimeSpanValue);
                }
                else
                {
                    log().Warn($"can not parse int value {appSettingsSection.Settings[strRetryTimeSpan].Value} for {strRetryTimeSpan}. please check the {configFile}. using the default for now: {RetryTimeSpan.TotalSeconds}");
                }

            }


            var strRetryTimes = configPrefix + @"RetryHandling_RetryTimes";
            if (appSettingsSection.Settings.AllKeys.Contains(strRetryTimes))
            {
                int retryTimesValue;
                // Unparsable text keeps the current count and logs a warning.
                if (int.TryParse(appSettingsSection.Settings[strRetryTimes].Value, out retryTimesValue))
                {
                    RetryTimes = retryTimesValue;
                }
                else
                {
                    log().Warn($"can not parse double value {appSettingsSection.Settings[strRetryTimes].Value} for {strRetryTimes}. please check the {configFile}. using the default for now: {RetryTimes}");
                }

            }

        }

    }
}
