namespace Core.Networking.Servers {
	/// <summary>
	/// Levels are cumulative in declaration order, so each level logs everything the levels before
	/// it log.
	/// </summary>
	public enum HttpServerExtendedLoggingLevel {

		/// <summary>
		/// Nothing extra is logged per request.
		/// </summary>
		None,

		/// <summary>
		/// RemoteAddress, Method and Path will be added to the log for every incoming request
		/// </summary>
		HttpConnectionInfos,

		/// <summary>
		/// HttpConnectionInfos + HttpResponseStatusCode  will be added to the log for every incoming request
		/// </summary>
		HttpDetails,

		/// <summary>
		/// HttpDetails + Will log full exceptions for everytime any unexpected error will be reported as 500
		/// </summary>
		AllExceptionsDetails,

		/// <summary>
		/// AllExceptionsDetails + HttpRequest body + HttpRequest parameters + HttpResponse body  will be added to the log for every incoming request
		/// </summary>
		PacketsDataDetails,

		/// <summary>
		/// AllExceptionsDetails + HttpRequest body + HttpRequest parameters + HttpResponse body + Http Response packet will be added to the log for every incoming request
		/// </summary>
		PacketsDataDetailsIncludingResponseBody
	}
}
