/*
 * Maps a numeric level onto the shared logger's severities, dropping messages that are only a
 * newline or a single period.
 */
using System;

namespace SOLDERA.Common.API.StreamAdapter.APITransform
{
    public static class LogHelper
    {
        public static void APIWriteLog(string msg,Exception ex, int level)
        {
            if (msg == System.Environment.NewLine || msg == ".")
            {
                return;
            }
            // Negative goes to Debug, 0 to 9 to Info, 10 to 19 to Warn and 20 or more to Error;
            // level 3 is written nowhere.
            if (level < 0)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Debug(msg,ex);
            }
            else if (level < 10)
            {
                if (level != 3)
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Info(msg,ex);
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
    }
}
