using System;

namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// Thrown by a request handler to answer with the response it carries.
	/// </summary>
	public class HttpServerResponseException : Exception
	{
		public HttpServerResponseException(HttpServerResponse response)
			: base("HTTP " + (int)response.Status + " " + response.StatusPhrase)
		{
			Response = response;
		}

		public HttpServerResponse Response { get; private set; }
	}
}
