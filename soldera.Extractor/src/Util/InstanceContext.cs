/*
 * Connects log output from API code, configured through macro-expanded config text, back to one
 * extractor instance. ReplaceConfigMacro stores this instance's APIWriteLog in a static map keyed
 * by its hash code. It then writes into the config an expression that calls that map entry.
 * APIWriteLog sends each line to the shared logger by level, then to the progress callback if one
 * is present.
 */
using System;
using System.Collections.Generic;

namespace soldera.Extractor.Util
{
    public class InstanceContext
    {
        /// <summary>
        /// Called on every log line; when it returns null, the line goes to the logger only.
        /// </summary>
        private Func<ExtractorProgress> getExtractorProgress;

        public class StaticContext
        {
            /// <summary>
            /// Shared by all instances; an instance with the same hash code replaces the earlier
            /// entry, and nothing here removes entries.
            /// </summary>
            public IDictionary<int, Action<string, Exception, int>> InstanceAPILogWriteLineMap = new Dictionary<int, Action<string, Exception, int>>();
        }

        public static StaticContext APIStaticContext = new StaticContext();

        public InstanceContext(Func<ExtractorProgress> getExtractorProgress)
        {
            this.getExtractorProgress = getExtractorProgress;
        }

        public string ReplaceConfigMacro(string configText, out Action<string, Exception, int> writeLog)
        {
            int APIStaticContextKey = this.GetHashCode();
            // The same delegate is stored in the map and handed back through writeLog.
            InstanceContext.APIStaticContext.InstanceAPILogWriteLineMap[APIStaticContextKey] = new Action<string, Exception, int>(this.APIWriteLog); writeLog = InstanceContext.APIStaticContext.InstanceAPILogWriteLineMap[APIStaticContextKey];

            // LogWriteLine01 becomes text that indexes the map; for key 12345 it reads
            // "...InstanceAPILogWriteLineMap[12345](msg, ex, level)".
            return SOLDERA.Common.API.StreamAdapter.ColliderTransform.MacroMapHelper.ReplaceConfigMacro(configText,
                new Dictionary<string, string>
                {
                    {
                        "ColliderAssembly01", "Extractor.exe,SOLDERALogger.dll,SOLDERACommonAPI.dll"
                    },
                    {
                        "ColliderNamespace01", "SOLDERA.Common.API.StreamAdapter"
                    },
                    {
                        "LogWriteLine01", "soldera.Extractor.Util.InstanceContext.APIStaticContext.InstanceAPILogWriteLineMap[" + APIStaticContextKey + "](msg, ex, level)"
                    },
                });
        }

        public void APIWriteLog(string msg, Exception ex, int level)
        {
            // Lines that are only a newline or "." skip the logger but still reach the progress
            // step below.
            if ((msg != Environment.NewLine) && (msg != "."))
            {
                // Levels below 0 go to Debug, 0 to 9 to Info except 3, which is dropped, 10 to 19
                // to Warn, and 20 or more to Error; for example, level 15 logs as Warn.
                if (level < 0) // Debug and verbose (level - DEBUG = -1)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Debug(msg, ex);
                }
                else if (level < 10) // 3 info
                {
                    if (level != 3)
                    {
                        SOLDERALog.SOLDERALogger.DEFAULT.Info(msg, ex);
                    }
                }
                else if (level < 20)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Warn(msg, ex);
                }
                else
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Error(msg, ex);
                }
            }

            ExtractorProgress progress = this.getExtractorProgress();
            if (progress != null)
            {
                // Negative levels reach the UI only while the logger has debug enabled; all other
                // levels pass this test.
                bool bNeedLogUI = false; if (level < 0) { if (SOLDERALog.SOLDERALogger.DEFAULT.RawLog.IsDebugEnabled) { bNeedLogUI = true; } } else { bNeedLogUI = true; };
                if (bNeedLogUI)
                {
                    // Uses the absolute level, so both 4 and -4 are kept off the UI; 3, for
                    // example, still passes.
                    int levelAbsolute = level * ((level < 0) ? -1 : 1); if ((levelAbsolute != 4) || (levelAbsolute == 3)) { bNeedLogUI = true; } else { bNeedLogUI = false; }
                }
                if (bNeedLogUI)
                {
                    // A "." is sent without a line break, while other text gets a leading CRLF;
                    // the exception message follows in the same form.
                    if (msg == ".")
                    {
                        progress(new ExtractorActionEventArgs(msg, ExtractorState.Exporting));
                        if (ex != null)
                        {
                            progress(new ExtractorActionEventArgs(ex.Message, ExtractorState.Exporting));
                        }
                    }
                    else
                    {
                        progress(new ExtractorActionEventArgs("\r\n" + msg, ExtractorState.Exporting));
                        if (ex != null)
                        {
                            progress(new ExtractorActionEventArgs("\r\n" + ex.Message, ExtractorState.Exporting)); 
                        }
                    }
                }
            }
        }
    }
}
