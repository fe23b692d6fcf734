/*
 * Exception types passing message and optional inner exception straight to Exception;
 * AccessTokenException derives from FrontException, so FrontException handlers also catch it.
 */
using System;

namespace SOLDERA.Common.API
{
    public class FrontException : Exception
    {
        public FrontException(string message) : base(message) { }
        public FrontException(string message, Exception innerException) : base(message, innerException) { }
    }
    public class AccessTokenException : FrontException
    {
        public AccessTokenException(string message) : base(message) { }
        public AccessTokenException(string message, Exception innerException) : base(message, innerException) { }
    }
}
