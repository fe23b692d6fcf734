/*
 * Runs a delegate again after failures, pausing a fixed 15 seconds between tries, and draws FTP
 * transfer progress as a console bar. The void RetryAction wraps its action so the generic
 * overload does all the looping, logging and rethrowing. The extractor handler repaints a gray bar
 * and a percentage on each event, and ends the line once when the transfer completes. The result
 * handler ignores events.
 */
using System;

using torsatra.Common.Util;

using System.Threading;

namespace soldera.Extractor
{
    public static class DAOHelper
    {
        private static readonly TimeSpan defaultRetryTimeSpan = TimeSpan.FromSeconds(15);

        public static void RetryAction(Action action, int maxRetryCount = 5)
        {
            // Returning null lets a void action reuse the generic retry loop.
            RetryAction<object>(() =>
            {
                action();
                return null;
            }, maxRetryCount);
        }

        public static T RetryAction<T>(Func<T> action, int maxRetryCount = 5)
        {
            var retryCount = 0;
            var retry = defaultRetryTimeSpan;
            while (true)
            {
                // With the default of 5, the action runs at most 6 times: failures 1 to 5 are
                // logged and followed by a pause, and the 6th is rethrown. With 0, the first
                // failure is rethrown.
                retryCount++;
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    if (retryCount <= maxRetryCount)
                    {
                        SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("Operation Fail for {0} time(s), try again after {1}. The Exception is:\r\n" +
                            "{2}\r\n{3}\r\n{4}\r\n" +
                            "Inner Exception is\r\n{5}\r\n{6}\r\n{7}",
                            retryCount, retry,
                            e.GetType(), e.Message, e.StackTrace,
                            e.InnerException == null ? "" : e.InnerException.GetType().ToString(),
                            e.InnerException == null ? "" : e.InnerException.Message,
                            e.InnerException == null ? "" : e.InnerException.StackTrace
                            );
                        Thread.Sleep(retry);
                    }
                    else
                    {
                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                }
            }
        }
    }

    internal class ExtractorConsoleFTPEventHandler : FTPEventHandler
    {
        private object o;

        private float progress;

        private bool duplicate;

        public void Handle(FTPEvent e)
        {
            // For example, Progress 50 of Size 200 gives 25, so points is 8 and columns 0 to 8 are
            // painted.
            progress = e.Progress * 100 / e.Size;
            int points = (int)progress / 3;
            // A transfer still in progress clears the flag, so after completion only the first
            // event at full size is drawn.
            if (e.Progress < e.Size)
                duplicate = false;
            if (!duplicate)
            {
                // Cursor moves can throw when output is redirected. Such errors are swallowed so
                // drawing cannot break the transfer.
                try
                {                   
                    for (int i = 0; i <= points; i++)
                    {
                        Console.CursorLeft = i;
                        Console.BackgroundColor = ConsoleColor.Gray;
                        Console.Write(' ');
                    }
                    Console.BackgroundColor = ConsoleColor.Black;
                    // At 100% the bar ends at column 33, so column 40 keeps the percentage clear
                    // of it.
                    Console.CursorLeft = 40;
                    Console.Write("[" + progress + "%]");
                }
                catch (Exception)
                {
                }
                if (e.Progress == e.Size)
                {
                    Console.WriteLine(" ");
                    duplicate = true;
                }
            }
        }

        public void Process(object o)
        {
            this.o = o;
        }
    }

    internal class ResultConsoleFTPEventHandler : FTPEventHandler
    {
        private object o;

        private float progress;

        private int now = 0;

        private bool duplicate;

        /// <summary>
        /// Every event is ignored, so this handler shows no progress.
        /// </summary>
        public void Handle(FTPEvent e)
        {
        }
        public void Process(object o)
        {
            this.o = o;
        }
    }
}
