/*
 * Declares an exception type derived from ApplicationException, whose constructors forward an
 * optional message and inner exception to the base class.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace SOLDERA.Common.API 
{
    [Serializable]
    [ComVisible(true)]
    public class DiscoverException : System.ApplicationException
    {
        public DiscoverException()
        {
        }

        public DiscoverException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wrapping a lower-level failure here keeps it as InnerException, along with its own stack
        /// trace.
        /// </summary>
        public DiscoverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
