/*
 * Writes messages and exception details to a Windows event log through a lazily created singleton
 * that registers its event source on first use. Every public overload funnels into
 * WriteEntry(message, type), which swallows any failure to create the singleton or to write the
 * entry.
 */
using System;
using System.Text;
using System.Diagnostics;


namespace torsatra.Common.Util
{
    /// <summary>
    /// Process-wide singleton that owns the handle to the "TorsatraLog" event log; callers only use
    /// the static WriteEntry overloads.
    /// </summary>
    public sealed class TorsatraEventLog
    {
        private static volatile TorsatraEventLog s_instance = null;
        private static readonly object s_mutex = new object();
        private EventLog eventLog1;

        private static TorsatraEventLog Instance
        {
            get
            {
                // The volatile field lets the unlocked check see a fully built instance. The
                // second check, under the lock, stops two threads from each creating one.
                if (s_instance == null)
                {
                    lock (s_mutex)
                    {
                        if (s_instance == null)
                        {
                            // If the constructor throws, s_instance stays null, so the next write
                            // tries again to create the source and the instance.
                            s_instance = new TorsatraEventLog();
                        }
                    }
                }

                return TorsatraEventLog.s_instance;
            }
        }

        private TorsatraEventLog()
        {
            // The source is created once and bound to the TorsatraLog log. Later runs find it and
            // skip creation.
            if (!System.Diagnostics.EventLog.SourceExists("TorsatraSource"))
            {
                System.Diagnostics.EventLog.CreateEventSource("TorsatraSource", "TorsatraLog");
            }
            eventLog1 = new System.Diagnostics.EventLog("TorsatraLog", ".", "TorsatraSource");
        }

        public static void WriteEntry(string message)
        {
            WriteEntry(message, EventLogEntryType.Information);
        }
        public static void WriteEntry(string message, EventLogEntryType type)
        {
            try
            {
                // Exceptions from Instance and from the write are both caught and dropped, so a
                // failed entry leaves no trace.
                TorsatraEventLog.Instance.eventLog1.WriteEntry(message, type);
            }
            catch (Exception)
            { }
        }
        public static void WriteEntry(Exception e)
        {
            WriteEntry(null, e);
        }
        /// <summary>
        /// e must be non-null, because e.Message is read before the guarded write. Only one level
        /// of InnerException is included. A null or empty message adds no leading line, which is
        /// how WriteEntry(e) produces exception text alone.
        /// </summary>
        public static void WriteEntry(string message, Exception e)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(message))
            {
                sb.Append(message);
                sb.Append(Environment.NewLine);
            }
            sb.Append("Exception Message: " + e.Message);
            sb.Append(Environment.NewLine);
            sb.Append("Exception StackTrace: " + e.StackTrace);
            sb.Append(Environment.NewLine);
            if (e.InnerException != null)
            {
                sb.Append(Environment.NewLine);
                sb.Append(" InnerException Message: " + e.InnerException.Message);
                sb.Append(Environment.NewLine);
                sb.Append(" InnerException StackTrace: " + e.InnerException.StackTrace);
                sb.Append(Environment.NewLine);
            }
            WriteEntry(sb.ToString(), EventLogEntryType.Error);
        }

    }
}
