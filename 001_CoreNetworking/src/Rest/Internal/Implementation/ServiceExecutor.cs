/*
 * Serves one method of a registered service. The constructor turns the method's path into an
 * anchored regex in which each {name} part becomes a named group. IsMatch tests a call path with
 * its query cut off. Execute binds the arguments from route, query and body, tells the observer,
 * and invokes the method on the object ServiceCreator returns. It then hands the outcome, value or
 * exception, to the response producer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Web;
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Rest.Internal.Helpers;
using Core.Networking.Servers.Entities;
using Core.Tools;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Runs one service method for the calls whose path matches the method's path, with its
	/// {name} parts as route values. A value that can't be bound answers with 400, a
	/// RestServiceException with its status and details, any other exception with 500 and details;
	/// error details are written in the method's response format, in which the client reads them.
	/// </summary>
	internal class ServiceExecutor : IServiceExecutor
	{
		private readonly MethodCallInfo _methodCallInfo;
		private readonly IBodySerializer _bodySerializer;
		private readonly Regex _pathExpression;

		public ServiceExecutor(MethodCallInfo methodCallInfo, IBodySerializer bodySerializer)
		{
			_methodCallInfo = methodCallInfo;
			_bodySerializer = bodySerializer;
			// Regex.Escape escapes '{' but not '}'. So "items/{id}/tags" becomes items/\{id}/tags,
			// and \{id} is replaced by (?<id>[^/]+). With the anchors added, "items/42/tags"
			// matches with id = "42", while "items/42/x/tags" does not, because a route value
			// cannot contain a slash.
			string pattern = Regex.Replace(Regex.Escape(methodCallInfo.Path), @"\\\{(\w+)}", "(?<$1>[^/]+)");
			_pathExpression = new Regex("^" + pattern + "$", RegexOptions.CultureInvariant);
		}

		public bool IsMatch(string callPath)
		{
			return _pathExpression.IsMatch(PathPart(callPath));
		}

		public void Execute(string callPath, ServiceCallData serviceCallData, ServiceMethodsServiceDesc serviceDesc,
			IHttpServerResponseProducer responseProducer, ref HttpServerResponse httpResponse)
		{
			BaseRestMethodAttribute attribute = _methodCallInfo.CallAttribute;
			ReceivedHttpRequest request = serviceCallData.Request;
			object result;
			HttpStatusCode status = HttpStatusCode.OK;
			string statusPhrase = null;
			try
			{
				string path = PathPart(callPath);
				var pathMatch = new PathMatcherResult(_pathExpression.Match(path));
				// The query text is everything from '?' on, or empty when there is none;
				// ParseQueryString decodes it into name/value pairs for the query parameters.
				var query = HttpUtility.ParseQueryString(callPath.Substring(path.Length));
				var arguments = new object[_methodCallInfo.Parameters.Length];
				try
				{
					// The body is read only when the method declares a body parameter; other
					// methods ignore whatever body the request carries.
					object body = _methodCallInfo.BodyParamType == null ? null : ReadBody(request);
					foreach (RestCallParameter parameter in _methodCallInfo.Parameters)
					{
						arguments[parameter.MethodParameterCallIndex] = parameter.CreateInvokeParameter(callPath, pathMatch, query, body);
					}
				}
				catch (Exception e) when (!(e is RestServiceException))
				{
					// A failure while reading the body or converting values becomes a 400 that
					// keeps the original as inner exception. A RestServiceException, such as a
					// missing query value, keeps its own status.
					throw new RestServiceException(e.Message, e, HttpStatusCode.BadRequest);
				}

				if (serviceDesc.Observer != null)
				{
					serviceDesc.Observer.BeforeCall(serviceDesc.Name, _methodCallInfo.Path, request);
				}
				try
				{
					result = _methodCallInfo.Method.Invoke(serviceDesc.ServiceCreator(), arguments);
				}
				catch (TargetInvocationException e)
				{
					// Reflection wraps the service's exceptions. Rethrowing the inner one with its
					// original stack trace lets the catches below see the real exception, so a
					// RestServiceException thrown by the service keeps its status. The throw after
					// it is never reached.
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}
			catch (RestServiceException e)
			{
				result = e;
				status = e.HttpStatusCode;
				statusPhrase = e.HttpStatusPhrase;
			}
			catch (Exception e)
			{
				// Unexpected failures are logged with the full exception and answered with 500,
				// with the original kept as inner exception.
				Log.Instance.LogError("[ServiceExecutor:Execute] {0} {1}: {2}", serviceDesc.Name, callPath, e);
				result = new RestServiceException(e.Message, e);
				status = HttpStatusCode.InternalServerError;
			}

			responseProducer.ProduceResponse(request, new RestServiceResult(result, attribute.ResponseFormat, attribute.JsonDateTimeFormat,
				attribute.JsonDecimalFormat, attribute.JsonNullValueHandling, status, statusPhrase), ref httpResponse);
			// AfterCall runs after the response is produced, so it sees the final httpResponse. It
			// also runs for failed calls, with the exception as result, even when binding failed
			// and BeforeCall was never called.
			if (serviceDesc.Observer != null)
			{
				serviceDesc.Observer.AfterCall(serviceDesc.Name, _methodCallInfo.Path, result, httpResponse);
			}
		}

		private static string PathPart(string callPath)
		{
			int queryStart = callPath.IndexOf('?');
			return queryStart < 0 ? callPath : callPath.Substring(0, queryStart);
		}

		/// <summary>
		/// The body as the method's body parameter, unpacked first when it came gzipped.
		/// </summary>
		private object ReadBody(ReceivedHttpRequest request)
		{
			string contentEncoding;
			string contentType;
			request.Headers.TryGetValue("Content-Encoding", out contentEncoding);
			request.Headers.TryGetValue("Content-Type", out contentType);
			byte[] data = request.GetBodyAsBytes() ?? new byte[0];
			using (var bodyStream = new WriteOnlyOptimizedForFixedSizeMemoryStream(data.Length))
			{
				// Only Content-Encoding decides decompression here; passing null as the content
				// type means a content type naming gzip does not trigger it.
				if (BodyContentHelper.IsContentGzipped(contentEncoding, null))
				{
					using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
					{
						gzip.Copy(bodyStream);
					}
				}
				else
				{
					bodyStream.Write(data, 0, data.Length);
				}

				BaseRestMethodAttribute attribute = _methodCallInfo.CallAttribute;
				return _bodySerializer.Deserialize(bodyStream, contentType, new BodySerializerParameters(_methodCallInfo.BodyParamType,
					attribute.RequestFormat, attribute.JsonDateTimeFormat, attribute.JsonDecimalFormat, attribute.JsonNullValueHandling));
			}
		}
	}
}
