using System.Collections.Generic;
using System.Text;

namespace Core.Networking.Servers.Entities
{
	/// <summary>
	/// One HTTP request as the server read it; header names are kept as they were received.
	/// </summary>
	public class ReceivedHttpRequest
	{
		private readonly byte[] body;

		public ReceivedHttpRequest(string method, string rawRequestUri, Dictionary<string, string> headers, byte[] body)
		{
			Method = method;
			RawRequestUri = rawRequestUri;
			Headers = headers;
			this.body = body;
		}

		public string Method { get; private set; }

		public string RawRequestUri { get; private set; }

		public Dictionary<string, string> Headers { get; private set; }

		public byte[] GetBodyAsBytes()
		{
			return body;
		}

		/// <summary>
		/// The body as UTF-8 text, or textWhenEmpty when there is none.
		/// </summary>
		public string GetBodyAsString(string textWhenEmpty)
		{
			return body == null || body.Length == 0 ? textWhenEmpty : Encoding.UTF8.GetString(body);
		}
	}
}
