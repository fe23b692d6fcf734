/*
 * Wraps a log4net logger so every message passes through EncryptPassword before it is written.
 * Construction loads log4net.config from the program folder the first time that path is seen. The
 * static lock and configuredPath shared by all instances make the other loggers skip reloading it.
 * Format calls build the text with string.Format only when arguments are given, and only
 * DebugFormat skips the work when Debug output is off.
 */
using System;
using System.IO;
using log4net;

namespace SOLDERALog
{
    /// <summary>
    /// log4net backed writer; the log4net.config beside the program sends the lines to a log file
    /// in the program's folder.
    /// </summary>
    public class Logger : IBDNALog
    {
        protected string _logname;
        protected string _logconfig;
        protected ILog log4;

        /// <summary>
        /// Shared by every instance, so constructing loggers on several threads configures log4net
        /// only once.
        /// </summary>
        static readonly object configLock = new object();
        /// <summary>
        /// The last config path applied; null until a config file is found.
        /// </summary>
        static string configuredPath;

        public Logger(string logName)
        {
            this._logname = logName;
            this._logconfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config");
            this.log4 = this.GetLogger(logName);
        }

        public static Logger Default
        {
            get { return SOLDERALogger.DEFAULT; }
        }

        /// <summary>
        /// Returns this same instance, not the shared SOLDERALogger.DEFAULT that the static Default
        /// returns.
        /// </summary>
        public Logger DEFAULT
        {
            get { return this; }
        }

        public string LogName
        {
            get { return this._logname; }
        }

        public string LogConfig
        {
            get { return this._logconfig; }
        }

        public ILog RawLog
        {
            get { return this.log4; }
        }

        public bool IsEverythings { get; set; }

        /// <summary>
        /// Loads the config file once per path, then returns the named logger.
        /// </summary>
        protected ILog GetLogger(string logName)
        {
            var repository = LogManager.GetRepository(typeof(Logger).Assembly);
            lock (configLock)
            {
                // Every Logger resolves the same path, so in practice this runs once per process.
                // If the file is missing, nothing is configured and configuredPath stays unset, so
                // a later logger tries again.
                if (configuredPath != this._logconfig && File.Exists(this._logconfig))
                {
                    // Set before Configure so the config file can refer to LogDir when its
                    // appenders are created.
                    GlobalContext.Properties["LogDir"] = AppDomain.CurrentDomain.BaseDirectory;
                    log4net.Config.XmlConfigurator.Configure(repository, new FileInfo(this._logconfig));
                    configuredPath = this._logconfig;
                }
            }
            // Loggers come from the repository of this assembly, the one configured above.
            return LogManager.GetLogger(typeof(Logger).Assembly, logName);
        }

        /// <summary>
        /// Lets a derived logger mask secrets before a message is written.
        /// </summary>
        protected virtual object EncryptPassword(object obj)
        {
            // The base logger writes messages unchanged.
            return obj;
        }

        string Format(string msg, object[] args)
        {
            // With no arguments the message is kept literally, so "{x}" stays "{x}", while ("a
            // {0}", 5) gives "a 5". An override of EncryptPassword must return a string here, or
            // the cast throws.
            return (string)EncryptPassword(args == null || args.Length == 0 ? msg : string.Format(msg, args));
        }

        public void Debug(object msg) { log4.Debug(EncryptPassword(msg)); }
        public void Debug(object msg, Exception ex) { log4.Debug(EncryptPassword(msg), ex); }
        /// <summary>
        /// The IsDebugEnabled check skips formatting when Debug is off; the other Format methods
        /// format every time.
        /// </summary>
        public void DebugFormat(string msg, params object[] args) { if (log4.IsDebugEnabled) log4.Debug(Format(msg, args)); }

        public void DebugEverythings(object msg, Exception ex)
        {
            if (IsEverythings) Debug(msg, ex);
        }

        public void DebugEverythings(string msg, params object[] args)
        {
            if (IsEverythings) DebugFormat(msg, args);
        }

        public void Error(object msg) { log4.Error(EncryptPassword(msg)); }
        public void Error(object msg, Exception ex) { log4.Error(EncryptPassword(msg), ex); }
        public void ErrorFormat(string msg, params object[] args) { log4.Error(Format(msg, args)); }
        public void Fatal(object msg) { log4.Fatal(EncryptPassword(msg)); }
        public void Fatal(object msg, Exception ex) { log4.Fatal(EncryptPassword(msg), ex); }
        public void FatalFormat(string msg, params object[] args) { log4.Fatal(Format(msg, args)); }
        public void Info(object msg) { log4.Info(EncryptPassword(msg)); }
        public void Info(object msg, Exception ex) { log4.Info(EncryptPassword(msg), ex); }
        public void InfoFormat(string msg, params object[] args) { log4.Info(Format(msg, args)); }
        public void Warn(object msg) { log4.Warn(EncryptPassword(msg)); }
        public void Warn(object msg, Exception ex) { log4.Warn(EncryptPassword(msg), ex); }
        public void WarnFormat(string msg, params object[] args) { log4.Warn(Format(msg, args)); }
        public void Log(object msg) { Info(msg); }
        /// <summary>
        /// The exception's Message becomes the log text, and the exception itself is passed along
        /// for its stack trace.
        /// </summary>
        public void Log(Exception ex) { Error(ex.Message, ex); }
        public void Log(object msg, Exception ex) { Error(msg, ex); }
    }
}
