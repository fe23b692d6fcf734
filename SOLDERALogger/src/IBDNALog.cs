/*
 * Contract of the shared log writer: one method each for Debug, Info, Warn, Error and Fatal, plus
 * Format variants taking placeholder arguments and Log shortcuts. The *Everythings calls write
 * only when IsEverythings is set. Logger implements it over log4net, and RawLog exposes that
 * underlying log4net logger.
 */
using System;

namespace SOLDERALog
{
    /// <summary>
    /// Log writer shared by every part of the program.
    /// </summary>
    public interface IBDNALog
    {
        /// <summary>
        /// For callers that need log4net features this interface does not wrap.
        /// </summary>
        log4net.ILog RawLog { get; }

        /// <summary>
        /// When true, the *Everythings calls write too.
        /// </summary>
        bool IsEverythings { get; set; }

        void Debug(object msg);
        void Debug(object msg, Exception ex);
        void DebugEverythings(object msg, Exception ex);
        void DebugEverythings(string msg, params object[] args);
        void DebugFormat(string msg, params object[] args);
        void Error(object msg);
        void Error(object msg, Exception ex);
        void ErrorFormat(string msg, params object[] args);
        void Fatal(object msg);
        void Fatal(object msg, Exception ex);
        void FatalFormat(string msg, params object[] args);
        void Info(object msg);
        void Info(object msg, Exception ex);
        void InfoFormat(string msg, params object[] args);
        void Warn(object msg);
        void Warn(object msg, Exception ex);
        void WarnFormat(string msg, params object[] args);
        /// <summary>
        /// Logger sends Log(msg) to Info and both Exception overloads to Error.
        /// </summary>
        void Log(object msg);
        void Log(Exception ex);
        void Log(object msg, Exception ex);
    }
}
