/// <summary>
/// A very simple logger.
/// Call Logger.Log(...) to log a message or an exception at any time.
/// </summary>

using System;
using System.Text;
using System.IO;
using System.Reflection;

namespace soldera.Normalize.Encryption.Common.Log
{
    /// <summary>
    /// One process-wide instance sits behind the static Log methods; each call appends one entry to
    /// Encryption.log.
    /// </summary>
    public class Logger : IDisposable
    {
        /// <summary>
        /// The singleton instance of the logger
        /// </summary>
        private static volatile Logger s_instance = null;


        /// <summary>
        /// A mutex object for thread-safe singleton instance creation
        /// </summary>
        private static readonly object s_mutex = new object();


        /// <summary>
        /// The file name where log will go
        /// </summary>
        private static string logFileName = null;


        // IDisposable members
        private bool m_disposed = false;
        private FileStream m_fs = null;
        private StreamWriter m_sw = null;
        // End IDisposable members

        /// <summary>
        /// Get the singleton instance of the Logger
        /// </summary>
        private static Logger Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists; the inner test stops two
                // threads that both passed the first test from each constructing one. volatile
                // keeps the published reference visible across threads.
                if (s_instance == null)
                {
                    lock (s_mutex)
                    {
                        if (s_instance == null)
                            s_instance = new Logger();
                    }
                }
                return s_instance;
            }
        }

        public Logger()
        {
            Assembly assembly = this.GetType().Assembly;
            // The log goes in a Log folder beside the assembly's folder: an assembly in root\bin
            // writes to root\Log\Encryption.log.
            logFileName = assembly.Location;
            logFileName = Path.GetDirectoryName(logFileName);
            logFileName = Directory.GetParent(logFileName).FullName + Path.DirectorySeparatorChar + "Log" + Path.DirectorySeparatorChar;
            logFileName = logFileName + "Encryption.log";

            // If that folder is missing, the file goes to root\bin\Encryption.log instead; no
            // folder is created.
            if (!Directory.Exists(Path.GetDirectoryName(logFileName)))
            {
                logFileName = Path.GetDirectoryName(assembly.Location) + Path.DirectorySeparatorChar + Path.GetFileName(logFileName);
            }
        }


        ~Logger()
        {
            Dispose(false);
        }


        // IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The writer and stream are closed only when called from Dispose, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_sw != null)
                    {
                        m_sw.Close();
                        m_sw = null;
                    }

                    if (m_fs != null)
                    {
                        m_fs.Close();
                        m_fs = null;
                    }
                }
            }
            m_disposed = true;
        }


        private void CheckDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("Logger");
        }
        // End IDisposable


        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="message">The message</param>
        public static void Log(string message)
        {
            Log(message, null);
        }

        /// <summary>
        /// Log an exception
        /// </summary>
        /// <param name="e">The exception</param>
        public static void Log(Exception e)
        {
            Log(null, e);
        }

        /// <summary>
        /// Log a message and an exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="e">The exception</param>
        public static void Log(string message, Exception e)
        {
            Instance.LogCore(message, e);
        }

        /// <summary>
        /// Actual logging code
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        private void LogCore(string message, Exception e)
        {
            // The file is opened in append mode for each entry and closed afterwards, so no handle
            // is held between entries.
            lock (s_mutex)
            {
            m_fs = new FileStream(logFileName, FileMode.Append, FileAccess.Write);
            m_sw = new StreamWriter(m_fs, Encoding.UTF8);

            StringBuilder sb = new StringBuilder();

            // DateTime.Now is local time, formatted with the current culture.
            sb.AppendLine("--[" + DateTime.Now + "]------------------------------------------------------");
            if (!string.IsNullOrEmpty(message))
            {
                sb.AppendLine(message);
            }

            // Only one level of InnerException is written; deeper ones are left out.
            if (e != null)
            {
                sb.AppendLine("Exception Message: " + e.Message);
                sb.AppendLine("Exception StackTrace: " + e.StackTrace);
                if (e.InnerException != null)
                {
                    sb.AppendLine();
                    sb.AppendLine(" InnerException Message: " + e.InnerException.Message);
                    sb.AppendLine(" InnerException StackTrace: " + e.InnerException.StackTrace);
                }
            }
            sb.AppendLine();

            // Flush before closing the stream, since closing the stream alone does not write out
            // the writer's buffered text.
            m_sw.WriteLine(sb);
            m_sw.Flush();

            m_fs.Close();
            }
        }
    }
}
