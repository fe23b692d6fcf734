/*
 * An exception that carries the ExecuteContext of the failed call, so handlers can inspect its
 * request, response and flags. The two-argument constructor passes a null inner exception.
 */
using System;

namespace SOLDERA.Common.API
{
    public class ExecuteException : Exception
    {
        private ExecuteContext executeContext;

        public ExecuteContext ExecuteContext { get { return executeContext; } }

        public ExecuteException(string message, ExecuteContext executeContext)
            : this(message, executeContext, null)
        {
        }

        public ExecuteException(string message, ExecuteContext executeContext, Exception innerException)
            : base(message, innerException)
        {
            this.executeContext = executeContext;
        }
    }
}
