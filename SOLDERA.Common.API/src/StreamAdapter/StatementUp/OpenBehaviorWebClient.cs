/*
 * WebClient whose requests use a configurable timeout, 30 seconds unless one is given.
 */
using System;
using System.Net;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public class OpenBehaviorWebClient : WebClient
    {        
        private TimeSpan _timeout;

        public OpenBehaviorWebClient()
            : this(TimeSpan.FromSeconds( 30 ))
        {
        }

        public OpenBehaviorWebClient( TimeSpan timeout )
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest( Uri address )
        {
            var request = base.GetWebRequest( address );
            // WebRequest.Timeout is in milliseconds, so the default gives 30000.
            request.Timeout = (int) _timeout.TotalMilliseconds;
            return request;
        }
    }
}
