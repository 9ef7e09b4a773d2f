using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// The reply the server writes: status line, headers and the body read from DataStream.
	/// </summary>
	public class HttpServerResponse
	{
		private string statusPhrase;

		public HttpServerResponse()
		{
			Status = HttpStatusCode.OK;
		}

		public string Version { get; set; }

		public HttpStatusCode Status { get; set; }

		/// <summary>
		/// Without a phrase of its own, the status name in words, such as "Not Found".
		/// </summary>
		public string StatusPhrase
		{
			get { return statusPhrase ?? Regex.Replace(Status.ToString(), "(?<=[a-z])(?=[A-Z])", " "); }
			set { statusPhrase = value; }
		}

		public Dictionary<string, string> Headers { get; set; }

		public Stream DataStream { get; set; }
	}
}
