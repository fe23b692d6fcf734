namespace SOLDERA.Common.API
{
	public partial class OAuthClientBase
	{
		/// <summary>
		/// Holds the access token of the session (the response command line and when it was
		/// retrieved); the client kind sets its own reader.
		/// </summary>
		public OAuthHeaderReader OAuthHeaderReader { get; set; }

		/// <summary>
		/// Executes with the stored token (refreshed when stale) and this client's alternatives.
		/// </summary>
		public T Execute<T>(ExecuteRequestBase executeRequest, ExecuteContext<T> context, ConfigBase config)
		{
			return Execute<T>(executeRequest, null, AltsByActionPath, context, config ?? this.config);
		}
	}
}
