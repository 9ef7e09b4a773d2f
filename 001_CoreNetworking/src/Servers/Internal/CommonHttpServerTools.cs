/*
 * Builds HTTP responses by asking a chain of request handlers in turn, turns handler failures into
 * error responses, and writes request and response details to the networking logger.
 * ProduceResponse starts from a response that already carries default headers, and the first
 * handler that accepts the request fills it in. BuildBodyMessageUsingHttpStatus supplies the
 * plain-text bodies for the 400 and 500 responses. Both logging methods do nothing while the
 * logger is disabled. They tag each line with the current managed thread id, so lines from
 * requests handled at the same time can be told apart.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Servers.Internal
{
	internal class CommonHttpServerTools
	{
		private NetworkingExtendedLogger _extendedLogger;

		public CommonHttpServerTools([NotNull] NetworkingExtendedLogger extendedLogger)
		{
			_extendedLogger = extendedLogger;
		}

		/// <summary>
		/// Handlers run in invocation-list order, and the first one that returns true wins; the
		/// handlers after it are not called. Every handler gets the same response by ref, so
		/// anything a handler sets before returning false is still there for the next one. A
		/// handler can also throw HttpServerResponseException to hand back a finished response.
		/// </summary>
		[CanBeNull]
		public HttpServerResponse ProduceResponse([CanBeNull] OnReceivedHttpRequest onReceivedHttpRequest,
			[NotNull] ReceivedHttpRequest request)
		{
			var serverResponse = new HttpServerResponse();
			DefaultHttpServerResponseSetterHelper.Set(ref serverResponse);
			try
			{
				if (onReceivedHttpRequest != null)
				{
					// The invocation list is walked by hand because invoking the multicast
					// delegate directly would only return the last handler's bool, so an earlier
					// handler's acceptance would be lost.
					foreach (Delegate invocationElement in onReceivedHttpRequest.GetInvocationList())
					{
						var currentInvocation = invocationElement as OnReceivedHttpRequest;
						if (currentInvocation != null && currentInvocation(request, ref serverResponse))
						{
							_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpDetails,
								"Response created successfully. Stauts: {0}, Thread: {1}", serverResponse.Status, ThreadId);
							return serverResponse;
						}
					}
				}
			}
			catch (HttpServerResponseException e)
			{
				_extendedLogger.LogError(HttpServerExtendedLoggingLevel.AllExceptionsDetails,
					"HttpServerResponseException - Created response with error info. Status: {0}, Thread: {1}", e.Response.Status, ThreadId);
				// The response comes from the exception rather than from serverResponse.
				return e.Response;
			}
			catch (Exception e)
			{
				// Closing stream is necessary because it was copied from response to socket and for another request/response it's absolute necessary to release it
				if (serverResponse.DataStream != null)
				{
					serverResponse.DataStream.Close();
				}
				_extendedLogger.LogError(HttpServerExtendedLoggingLevel.AllExceptionsDetails,
					"General error: {0} (responding with InternalServerError) on Thread: {1}", e.Message, ThreadId);
				// Any other exception becomes a 500 whose body names only the status and path; the
				// exception stays in the log.
				return DefaultHttpServerResponseHelper.GetSimpleResponse(HttpStatusCode.InternalServerError,
					BuildBodyMessageUsingHttpStatus(HttpStatusCode.InternalServerError, request));
			}
			// Null means no handler was registered or none accepted the request, and the caller
			// must decide what to send.
			return null;
		}

		public HttpServerResponse ProduceBadRequestResponse(ReceivedHttpRequest request)
		{
			var response = DefaultHttpServerResponseHelper.GetSimpleResponse(HttpStatusCode.BadRequest,
				BuildBodyMessageUsingHttpStatus(HttpStatusCode.BadRequest, request));
			_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpConnectionInfos,
				"Created simple response with status 'BadRequest'. Thread: {0}", ThreadId);
			return response;
		}

		public string BuildBodyMessageUsingHttpStatus(HttpStatusCode httpStatusCode, ReceivedHttpRequest request)
		{
			var builder = new StringBuilder();
			// For example, BadRequest with RawRequestUri "/items?id=3" gives "BadRequest (400) -
			// Requested path: /items?id=3". A null request or an empty URI ends in " - Requested
			// path is empty" instead.
			builder.AppendFormat("{0} ({1})", httpStatusCode, (int)httpStatusCode);
			builder.Append(request == null || string.IsNullOrEmpty(request.RawRequestUri)
				? " - Requested path is empty"
				: " - Requested path: " + request.RawRequestUri);
			return builder.ToString();
		}

		public void LogIncomingRequestInfoIfConfigured([NotNull] ReceivedHttpRequest receivedHttpRequest,
			[CanBeNull] string clientIpAddress)
		{
			// Returning here skips the header lookups and the body conversion when extended
			// logging is off.
			if (!_extendedLogger.Enabled)
				return;
			if (!string.IsNullOrEmpty(clientIpAddress))
			{
				_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpDetails, "Request from ip {0} parsed properly. Thread: {1}",
					clientIpAddress, ThreadId);
			}

			string encoding = receivedHttpRequest.Headers.ContainsKey("Content-Encoding")
				? receivedHttpRequest.Headers["Content-Encoding"]
				: null;
			string accept = receivedHttpRequest.Headers.ContainsKey("Accept") ? receivedHttpRequest.Headers["Accept"] : "none";
			string uri = receivedHttpRequest.RawRequestUri;
			if (!string.IsNullOrEmpty(encoding))
			{
				_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpDetails,
					"Request details: \n\tUri: {0}. \n\t[Accept]: {1} \n\t[Content-Encoding]: {2} \n\tThread: {3}", uri, accept, encoding,
					ThreadId);
			}
			else
			{
				_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpDetails,
					"Request details: \n\tUri: {0}. \n\t[Accept]: {1} \n\tThread: {2}", uri, accept, ThreadId);
			}
			string receivedBody;
			// A gzip body is compressed binary, so it is logged as Base64 of the raw bytes instead
			// of being decoded as text, and ToLowerInvariant lets "GZIP" match too. Any other
			// encoding, or none at all, goes through GetBodyAsString with "none" as the fallback.
			if (!string.IsNullOrEmpty(encoding) && encoding.ToLowerInvariant() == "gzip")
			{
				byte[] receivedBodyInBytes = receivedHttpRequest.GetBodyAsBytes();
				if (receivedBodyInBytes == null || receivedBodyInBytes.Length == 0)
					receivedBody = "none";
				else
					receivedBody = Convert.ToBase64String(receivedBodyInBytes, 0, receivedBodyInBytes.Length);
			}
			else
			{
				receivedBody = receivedHttpRequest.GetBodyAsString("none");
			}
			_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.PacketsDataDetails,
				"Request body: \n{0} \n\tThread: {1}", receivedBody, ThreadId);
		}

		public void LogOutgoingResponseInfoIfConfigured([NotNull] HttpServerResponse serverResponse,
			[CanBeNull] string clientIpAddress, [CanBeNull] string clientIpPort, [CanBeNull] Func<byte[]> responseBody)
		{
			if (!_extendedLogger.Enabled)
				return;
			string responseContentType;
			serverResponse.Headers.TryGetValue("Content-Type", out responseContentType);
			string responseContentLength;
			serverResponse.Headers.TryGetValue("Content-Length", out responseContentLength);
			_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpDetails,
				"Response details: \n\t[content-type]: {0} \n\t[content-length]: {1}\n\tThread: {2}", responseContentType ?? "none",
				responseContentLength ?? "none", ThreadId);
			// The body comes through a delegate, so its bytes are only produced at the highest
			// detail level; below that level responseBody is never invoked. The bytes are printed
			// as UTF-8 whatever the Content-Type says.
			if (_extendedLogger.ExtendedLoggingLevel >= HttpServerExtendedLoggingLevel.PacketsDataDetailsIncludingResponseBody && responseBody != null)
			{
				byte[] bodyInBytes = responseBody();
				_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.PacketsDataDetailsIncludingResponseBody,
					"Response body: \n{0} \n\tThread: {1}", bodyInBytes == null || bodyInBytes.Length == 0 ? "none" : Encoding.UTF8.GetString(bodyInBytes), ThreadId);
			}
			_extendedLogger.LogDebug(HttpServerExtendedLoggingLevel.HttpConnectionInfos,
				"Response with status {0} sent to {1}:{2}. Thread: {3}", serverResponse.Status, clientIpAddress, clientIpPort, ThreadId);
		}

		private string ThreadId
		{
			// The invariant culture makes the id look the same in every log line, whatever the
			// thread's culture.
			get { return Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture); }
		}
	}
}
