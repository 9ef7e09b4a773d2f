using System;
using System.Collections.Generic;

using Core.Networking.Servers.Entities;

namespace Core.Networking.Servers.Internal
{
	internal static class DefaultHttpServerResponseSetterHelper
	{
		/// <summary>
		/// Passed by ref so an empty response passed in gets its own header dictionary assigned.
		/// </summary>
		public static void Set(ref HttpServerResponse serverResponse)
		{
			serverResponse.Version = "HTTP/1.1";
			if (serverResponse.Headers == null)
			{
				serverResponse.Headers = new Dictionary<string, string>();
			}
			serverResponse.Headers["Server"] = "SimpleHTTPServer";
			// The "r" format writes the RFC 1123 pattern used in HTTP dates; it labels the time GMT
			// without converting it, so the time must be UTC.
			serverResponse.Headers["Date"] = DateTime.UtcNow.ToString("r");
			// Every reply asks the client to close the connection after it.
			serverResponse.Headers["Connection"] = "Close";
		}
	}
}
