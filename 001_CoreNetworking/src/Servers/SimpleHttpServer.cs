/*
 * Serves one HTTP request per accepted connection: OnHandleConnection reads it with ReadRequest,
 * turns it into a response through the tools and the subscribed handlers, writes it with
 * WriteResponse, then disposes the stream, which closes the socket. ReadRequest buffers bytes
 * until the blank line that ends the headers, parses the request line and headers, then reads
 * exactly Content-Length body bytes, some of which may already be in the header buffer. Any
 * exception while serving is logged as a warning and ends only that connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Core.Networking.Servers.Entities;
using Core.Networking.Servers.Internal;
using Core.Tools;

namespace Core.Networking.Servers
{
	/// <summary>
	/// HTTP/1.1 server: per connection it reads one request (request line, headers and a
	/// Content-Length body), answers it through the OnReceivedHttpRequest handlers and closes.
	/// No handler taking the request gives 404, a request that cannot be read 400.
	/// </summary>
	public class SimpleHttpServer : BaseSocketServer
	{
		/// <summary>
		/// Checked before each read, so the buffered header can exceed this by up to one 4096-byte
		/// read before the request is rejected.
		/// </summary>
		private const int MaxHeaderBytes = 65536;

		private readonly CommonHttpServerTools tools;

		public SimpleHttpServer(int port, HttpServerExtendedLoggingLevel extendedLoggingLevel)
			: base(port, BeginAcceptSocketStrategy.AtTheBeginning)
		{
			tools = new CommonHttpServerTools(new NetworkingExtendedLogger(extendedLoggingLevel));
		}

		/// <summary>
		/// Handlers in subscription order; the first that returns true gives the response.
		/// </summary>
		public event OnReceivedHttpRequest OnReceivedHttpRequest;

		protected override void OnHandleConnection(Socket socket)
		{
			var remote = socket.RemoteEndPoint as IPEndPoint;
			string clientIp = remote == null ? null : remote.Address.ToString();
			string clientPort = remote == null ? null : remote.Port.ToString(CultureInfo.InvariantCulture);
			try
			{
				// A read that waits longer than 30 seconds throws, and the catch below logs it and
				// drops the connection.
				socket.ReceiveTimeout = 30000;
				// The stream owns the socket, so disposing it closes the socket, on exceptions
				// too.
				using (var stream = new NetworkStream(socket, true))
				{
					ReceivedHttpRequest request = ReadRequest(stream);
					HttpServerResponse response;
					if (request == null)
					{
						// Unreadable bytes are answered with 400 and never reach the handlers or
						// the request log.
						response = tools.ProduceBadRequestResponse(null);
					}
					else
					{
						tools.LogIncomingRequestInfoIfConfigured(request, clientIp);
						response = tools.ProduceResponse(OnReceivedHttpRequest, request)
							?? DefaultHttpServerResponseHelper.GetSimpleResponse(HttpStatusCode.NotFound,
								tools.BuildBodyMessageUsingHttpStatus(HttpStatusCode.NotFound, request));
					}

					// The body is kept here because WriteResponse has already disposed DataStream;
					// the logger reads it through the lambda.
					byte[] body = WriteResponse(stream, response);
					tools.LogOutgoingResponseInfoIfConfigured(response, clientIp, clientPort, () => body);
				}
			}
			catch (Exception e)
			{
				Log.Instance.LogWarning("[SimpleHttpServer]: {0}", e.Message);
			}
		}

		/// <summary>
		/// Null when the bytes are not an HTTP request.
		/// </summary>
		private static ReceivedHttpRequest ReadRequest(NetworkStream stream)
		{
			var received = new MemoryStream();
			var buffer = new byte[4096];
			int headerEnd;
			while ((headerEnd = IndexOfHeaderEnd(received)) < 0)
			{
				int count = stream.Read(buffer, 0, buffer.Length);
				// End of stream before the blank line, or too many bytes without one, means this
				// is not a request.
				if (count <= 0 || received.Length > MaxHeaderBytes)
				{
					return null;
				}
				received.Write(buffer, 0, count);
			}

			// headerEnd is the first CR of the blank line, so the text stops before it. For "GET /
			// HTTP/1.1\r\nHost: a\r\n\r\n", headerEnd is 23 and the lines are "GET / HTTP/1.1" and
			// "Host: a". Latin1 maps each byte to one character.
			string[] lines = Encoding.Latin1.GetString(received.GetBuffer(), 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
			string[] requestLine = lines[0].Split(' ');
			// Exactly three space-separated parts are required, so a doubled space in the line
			// makes it fail.
			if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/", StringComparison.Ordinal))
			{
				return null;
			}

			// Names keep their received spelling and are looked up in any letter case.
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				// A line with no colon, or starting with one, fails; a repeated name keeps its
				// last value.
				if (colon <= 0)
				{
					return null;
				}
				headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}

			string contentLengthText;
			string expect;
			int contentLength = 0;
			// NumberStyles.None accepts digits only, so a sign, spaces or a value above
			// int.MaxValue give null; with no header the body is empty.
			if (headers.TryGetValue("Content-Length", out contentLengthText)
				&& !int.TryParse(contentLengthText, NumberStyles.None, CultureInfo.InvariantCulture, out contentLength))
			{
				return null;
			}
			if (headers.TryGetValue("Expect", out expect) && string.Equals(expect, "100-continue", StringComparison.OrdinalIgnoreCase))
			{
				// Written before the body is read, so a client that waits for it goes on to send
				// the body.
				byte[] continueLine = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				stream.Write(continueLine, 0, continueLine.Length);
			}

			var body = new byte[contentLength];
			// These are the bytes already received after the four-byte blank line, capped at
			// contentLength. With 30 bytes received, headerEnd 20 and Content-Length 10, 6 bytes
			// are copied and 4 more are read.
			int read = Math.Min(contentLength, (int)received.Length - headerEnd - 4);
			Array.Copy(received.GetBuffer(), headerEnd + 4, body, 0, read);
			while (read < contentLength)
			{
				int count = stream.Read(body, read, contentLength - read);
				if (count <= 0)
				{
					// The connection closed before the whole body arrived.
					return null;
				}
				read += count;
			}
			return new ReceivedHttpRequest(requestLine[0], requestLine[1], headers, body);
		}

		private static int IndexOfHeaderEnd(MemoryStream received)
		{
			byte[] bytes = received.GetBuffer();
			for (int i = 0; i + 3 < received.Length; i++)
			{
				if (bytes[i] == '\r' && bytes[i + 1] == '\n' && bytes[i + 2] == '\r' && bytes[i + 3] == '\n')
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Writes the status line, the headers (with Content-Length when the response has none) and
		/// the body read from DataStream, which is then closed; returns the body.
		/// </summary>
		private static byte[] WriteResponse(NetworkStream stream, HttpServerResponse response)
		{
			byte[] body = new byte[0];
			if (response.DataStream != null)
			{
				using (Stream data = response.DataStream)
				using (var copy = new MemoryStream())
				{
					data.CopyTo(copy);
					body = copy.ToArray();
				}
			}
			if (response.Headers == null)
			{
				response.Headers = new Dictionary<string, string>();
			}
			// The match ignores case; a Content-Length the handler set is kept as it is.
			if (!response.Headers.Keys.Any(k => string.Equals(k, "Content-Length", StringComparison.OrdinalIgnoreCase)))
			{
				response.Headers["Content-Length"] = body.Length.ToString(CultureInfo.InvariantCulture);
			}

			var head = new StringBuilder();
			// A null Version writes HTTP/1.1.
			head.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}\r\n", response.Version ?? "HTTP/1.1", (int)response.Status, response.StatusPhrase);
			foreach (KeyValuePair<string, string> header in response.Headers)
			{
				head.AppendFormat("{0}: {1}\r\n", header.Key, header.Value);
			}
			head.Append("\r\n");
			byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
			stream.Write(headBytes, 0, headBytes.Length);
			stream.Write(body, 0, body.Length);
			return body;
		}
	}
}
