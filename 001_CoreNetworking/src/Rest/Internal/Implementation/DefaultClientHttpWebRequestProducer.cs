/*
 * Builds an HttpWebRequest for one REST method call. It forms the URL from the host path and the
 * method's call path, and sets the HTTP verb, Accept and gzip Accept-Encoding headers. When a body
 * is present it serializes it with DefaultBodySerializer, can gzip it, and sets the content
 * headers. It then applies timeouts, content-length and Expect100Continue settings before the
 * optional call observer. The body bytes are written last, after all headers and settings are
 * final.
 */
using System;
using System.Net;
using Core.Networking.Rest.Internal.Entities;
using Core.Types;

using System.IO;
using System.IO.Compression;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class DefaultClientHttpWebRequestProducer : IClientHttpWebRequestProducer
	{
		public HttpWebRequest Create(string hostAndServiceNamePath, MethodCallInfo mci, object[] callParameters, RestServiceClientCreatorParams clientParameters)
		{
			string restCallPath;
			object bodyParam;
			// FillRestCallPathAndBody splits the call arguments into the relative path and an
			// optional body object. A null body means the request is sent without a body.
			mci.FillRestCallPathAndBody(callParameters, out restCallPath, out bodyParam);

			string callPath = hostAndServiceNamePath + "/" + restCallPath;
			HttpWebRequest request = CreateWebRequest(mci, clientParameters, callPath);

			if (bodyParam != null)
			{
				byte[] bodyData;
				SetupBody(mci, clientParameters, request, bodyParam, out bodyData);
				// The observer runs after the body headers are set, so it sees the final
				// ContentType and ContentLength. The body is written only afterwards, because
				// HttpWebRequest rejects header changes once the request stream has been obtained.
				HandleObserverCallAndCustomization(mci, clientParameters, callPath, request);

				// Write body
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(bodyData, 0, bodyData.Length);
				}
			}
			else
			{
				HandleObserverCallAndCustomization(mci, clientParameters, callPath, request);
			}

			return request;
		}

		[return: NotNull]
		private static HttpWebRequest CreateWebRequest(
			[NotNull] MethodCallInfo mci, 
			[NotNull] RestServiceClientCreatorParams clientParameters,
			[NotNull] string callPath)
		{
			if (clientParameters.Logger.LogCallPath)
			{
				LoggerHelper.LogInfo(clientParameters.Logger, "[DefaultClientHttpWebRequestProducer:Create] Calling: " + callPath);
			}

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(callPath);
			request.KeepAlive = clientParameters.KeepAlive;
			request.Method = GetHttpMethod(mci.HttpMethod);
			request.Accept = GetHttpAccept(mci.CallAttribute.ResponseFormat);
			// Compressed responses are always requested, whatever the client settings are.
			request.Headers["Accept-Encoding"] = "gzip";

			return request;
		}

		private static void SetupBody(
			[NotNull] MethodCallInfo mci,
			[NotNull] RestServiceClientCreatorParams clientParameters,
			[NotNull] HttpWebRequest request,
			[NotNull] object bodyParam,
			out byte[] bodyData)
		{
			BodySerializerParameters bodyParams = new BodySerializerParameters(
													mci.BodyParamType,
													mci.CallAttribute.RequestFormat,
													mci.CallAttribute.JsonDateTimeFormat,
													mci.CallAttribute.JsonDecimalFormat,
													mci.CallAttribute.JsonNullValueHandling);
			// A default serializer is used, so request bodies are never logged. The null hint
			// leaves the choice of format to RequestFormat and the body type.
			DefaultBodySerializer serializer = new DefaultBodySerializer();
			SerializationResult serResult = serializer.Serialize(bodyParam, null, bodyParams);

			if (clientParameters.Compression == CompressionAlgorithm.Gzip)
			{
				using (MemoryStream memStream = new MemoryStream())
				{
					// The gzip stream is disposed before ToArray so that the compressed trailer is
					// flushed into memStream.
					using (GZipStream gzipStream = new GZipStream(memStream, CompressionMode.Compress))
					{
						gzipStream.Write(serResult.Data, 0, serResult.Data.Length);
					}

					bodyData = memStream.ToArray();
				}
				request.Headers["Content-Encoding"] = "gzip";
			}
			else
			{
				bodyData = serResult.Data;
			}

			// ContentLength is the length of the bytes actually sent, which is the compressed size
			// when gzip is used.
			request.ContentLength = bodyData.Length;

			// XML is the fallback content type, and it is the one used for the Xml format.
			string contentFormat = "application/xml; charset=utf-8";
			if (serResult.Format == SerializationResult.SerializedFormat.Multipart)
			{
				contentFormat = string.Format("multipart/form-data; boundary={0}", serResult.Boundary);
			}
			else if (serResult.Format == SerializationResult.SerializedFormat.Json)
			{
				contentFormat = "application/json; charset=utf-8";
			}
			else if (serResult.Format == SerializationResult.SerializedFormat.Binary)
			{
				contentFormat = "application/octet-stream";
			}
			request.ContentType = contentFormat;
		}

		private static void HandleObserverCallAndCustomization(
			[NotNull] MethodCallInfo mci,
			[NotNull] RestServiceClientCreatorParams clientParameters,
			[NotNull] string callPath,
			[NotNull] HttpWebRequest request)
		{
			if (clientParameters.Timeout.HasValue)
			{
				request.Timeout = clientParameters.Timeout.Value;
			}
			// A per-call value of 0 or more overrides the client-wide timeout, and a negative
			// value keeps it. The read/write timeout below follows the same rule.
			if (mci.CallAttribute.ClientCallTimeout >= 0)
			{
				request.Timeout = mci.CallAttribute.ClientCallTimeout;
			}

			if (clientParameters.ReadWriteTimeout.HasValue)
			{
				request.ReadWriteTimeout = clientParameters.ReadWriteTimeout.Value;
			}
			if (mci.CallAttribute.ClientCallReadWriteTimeout >= 0)
			{
				request.ReadWriteTimeout = mci.CallAttribute.ClientCallReadWriteTimeout;
			}

			if (clientParameters.EnforceHttpContentLength || mci.CallAttribute.ClientCallEnforceHttpContentLength)
			{
				if (mci.HttpMethod == MethodCallInfo.HttpMethodType.Post ||
					mci.HttpMethod == MethodCallInfo.HttpMethodType.Put)
				{
					// Only bodiless POST and PUT calls get here with no length set, since a body
					// always sets a positive ContentLength. An explicit 0 makes the request state
					// a zero length.
					if (string.IsNullOrEmpty(request.Headers.Get("Content-Length")) && request.ContentLength <= 0)
					{
						request.ContentLength = 0;
					}
				}
			}

			if (clientParameters.Expect100Continue == false)
			{
				// The setting goes on the ServicePoint, which the framework shares between
				// requests to the same endpoint.
				request.ServicePoint.Expect100Continue = false;
			}

			IClientCallObserver callObserver = clientParameters.ClientCallObserver;
			if (callObserver != null)
			{
				// The observer is called last, so it sees every setting made above and can still
				// change the request.
				callObserver.BeforeCall(callPath, mci.CallAttribute.Path, request);
			}
		}

		private static string GetHttpMethod(MethodCallInfo.HttpMethodType httpMethodType)
		{
			switch (httpMethodType)
			{
				case MethodCallInfo.HttpMethodType.Get: return "GET";
				case MethodCallInfo.HttpMethodType.Put: return "PUT";
				case MethodCallInfo.HttpMethodType.Post: return "POST";
				case MethodCallInfo.HttpMethodType.Delete: return "DELETE";
				case MethodCallInfo.HttpMethodType.Patch: return "PATCH";

				// Values outside the five listed verbs throw here, before any request is built.
				default: throw new ArgumentException("Unknown HttpMethod enum value!");
			}
		}

		private static string GetHttpAccept(WebMessageFormat responseFormat)
		{
			switch (responseFormat)
			{
				case WebMessageFormat.AutoPreferXml:
				case WebMessageFormat.ForceXml:
					return "application/xml";
				case WebMessageFormat.AutoPreferJson:
				case WebMessageFormat.ForceJson:
					return "application/json";

				// Both XML formats ask for application/xml and both JSON formats for
				// application/json. Any other value throws.
				default: throw new ArgumentException("Unknown WebMessageFormat enum value!");
			}
		}
	}
}
