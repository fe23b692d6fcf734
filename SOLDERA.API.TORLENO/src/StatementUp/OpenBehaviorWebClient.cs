/*
 * Extends WebClient so every request it creates gets a timeout, thirty seconds by default, set in
 * milliseconds on the WebRequest.
 */
using System;
using System.Net;

namespace SOLDERA.API.TORLENO.StatementUp
{
	public class OpenBehaviorWebClient : WebClient
	{
		private TimeSpan _timeout;

		public OpenBehaviorWebClient() : this(TimeSpan.FromSeconds(30))
		{
		}

		public OpenBehaviorWebClient(TimeSpan timeout)
		{
			_timeout = timeout;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			var result = base.GetWebRequest(address);
			result.Timeout = (int)_timeout.TotalMilliseconds;
			return result;
		}
	}
}
