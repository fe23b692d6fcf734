/*
 * Runs a delegate and, when it throws, logs a warning with the exception and any inner exception,
 * waits a fixed 15 seconds and calls it again, until it succeeds or the retry limit is used up;
 * the void overload wraps its action so it runs through the same generic loop.
 */
using System;

namespace SOLDERA.Common.API.StreamAdapter.APITransform
{
    static public class DAOHelper
    {
        static readonly TimeSpan defaultRetryTimeSpan = TimeSpan.FromSeconds(15);
        static public void RetryAction(Action action,int maxRetryCount = 5)
        {
            RetryAction(() =>
            {
                action();
                return (object)null;
            }, maxRetryCount);
        }
        static public T RetryAction<T>(Func<T> action, int maxRetryCount = 5)
        {
            int retryCount = 0;
            TimeSpan sleepInterval = defaultRetryTimeSpan;
            while (true)
            {
                retryCount++;
                try
                {
                    return action();
                }
                catch (Exception e)
                {                        
                    // The counter rises before each call, so maxRetryCount 5 allows six calls in
                    // all: the sixth failure makes retryCount 6 and is rethrown; with 0 the first
                    // failure is rethrown.
                    if (retryCount <= maxRetryCount)
                    {
                        SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat(
@"Operation Fail for {0} time(s), try again after {1}. The Exception is:
{2}
{3}
{4}
Inner Exception is
{5}
{6}
{7}",
                            retryCount, sleepInterval, e.GetType(), e.Message, e.StackTrace,
                            e.InnerException == null ? "" : e.InnerException.GetType().ToString(), e.InnerException == null ? "" : e.InnerException.Message, e.InnerException == null ? "" : e.InnerException.StackTrace);
                        System.Threading.Thread.Sleep(sleepInterval);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
