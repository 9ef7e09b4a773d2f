using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Core.Networking.Servers.Entities;

namespace Core.Networking.Servers.Internal
{
	internal static class DefaultHttpServerResponseHelper
	{
		/// <summary>
		/// A response with the default headers, the status and a plain text body.
		/// </summary>
		public static HttpServerResponse GetSimpleResponse(HttpStatusCode status, string text)
		{
			var response = new HttpServerResponse();
			DefaultHttpServerResponseSetterHelper.Set(ref response);
			SetStatus(status, null, ref response);
			SetBodyAsPlainText(text, ref response);
			return response;
		}

		/// <summary>
		/// A null phrase leaves the status name in words.
		/// </summary>
		public static void SetStatus(HttpStatusCode status, string phrase, ref HttpServerResponse response)
		{
			response.Status = status;
			response.StatusPhrase = phrase;
		}

		public static void SetBodyAsPlainText(string text, ref HttpServerResponse response)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			response.DataStream = new MemoryStream(body);
			response.Headers["Content-Type"] = "text/plain; charset=utf-8";
			response.Headers["Content-Length"] = body.Length.ToString(CultureInfo.InvariantCulture);
		}
	}
}
