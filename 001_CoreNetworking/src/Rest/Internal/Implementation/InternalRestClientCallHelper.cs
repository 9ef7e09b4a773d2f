/*
 * Performs one blocking REST client call over HttpWebRequest and turns the HTTP outcome into
 * either a result object or a RestServiceException. PerformRestCall builds the request,
 * GetResponse obtains the response (directly, or through Begin/EndGetResponse with a timeout), and
 * HandleResponse routes 2xx responses to ProcessCorrectResponseAndReturnInvocationResult and other
 * statuses to DeserializeErrorDetails. A WebException that carries a response goes through
 * CreateWebException, which reads the same error details. The success and error paths both buffer
 * the body into memory and undo gzip before the shared body serializer runs. A per-thread wait
 * event is kept only for the Mono asynchronous path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using Core.Networking.Rest.Internal.Helpers;
using Core.Tools;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Internal http call performer
	/// </summary>
	internal class InternalRestClientCallHelper
	{
		/// <summary>
		/// Shared by the success path, which deserializes the return type, and the error path,
		/// which deserializes RestServiceExceptionDetails.
		/// </summary>
		[NotNull]
		private readonly IBodySerializer _bodySerializer;

		/// <summary>
		/// Evaluated once per process, because Type.GetType returns non-null only when the Mono
		/// runtime type is loaded.
		/// </summary>
		private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Each calling thread gets its own event, created lazily in GetResponse because
		/// thread-static fields get no per-thread initializer. A thread that blocks on its own
		/// event cannot be released by another caller's signal.
		/// </summary>
		[ThreadStatic]
		private static AutoResetEvent _monoAsyncGetResponseAutoResetEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalRestClientCallHelper"/> class.
		/// </summary>
		/// <param name="bodySerializer">The body serializer.</param>
		public InternalRestClientCallHelper([NotNull] IBodySerializer bodySerializer)
		{
			_bodySerializer = bodySerializer;
		}

		/// <summary>
		/// Peforms the web call
		/// </summary>
		/// <param name="webRequestCreator">The web request creator.</param>
		/// <param name="callPath">The call path.</param>
		/// <param name="serviceName">Name of the service.</param>
		/// <param name="methodCallAttribute">The method Call Attribute.</param>
		/// <param name="returnParamType">Return type of the param.</param>
		/// <param name="parameters">The REST service client creator parameters.</param>
		/// <returns>The result object</returns>
		public object PerformRestCall([NotNull] Func<HttpWebRequest> webRequestCreator, [NotNull] string callPath, [NotNull] string serviceName, [NotNull] BaseRestMethodAttribute methodCallAttribute, [CanBeNull] Type returnParamType, [NotNull] RestServiceClientCreatorParams parameters)
		{
			try
			{
				HttpWebRequest webRequest = webRequestCreator();
				using(new ThreadAbortHandler(webRequest))
				{
					try
					{
						LogExpandedIntState("[RestClientCallHelper:PerformRestCall] Before GetResponse", parameters);
						// The response is disposed when HandleResponse returns or throws, so the
						// success path copies the whole body into memory before deserializing.
						using (HttpWebResponse response = GetResponse(parameters, webRequest))
						{
						    return HandleResponse(serviceName, methodCallAttribute, returnParamType, parameters, response);
						}
					}
					catch(WebException e)
					{
						// A WebException without a response is rethrown unchanged. This includes
						// the timeout WebException that GetResponse creates itself.
						if(e.Response == null)
						{
							throw;
						}

						throw CreateWebException(serviceName, methodCallAttribute, parameters, e);
					}
				}
			}
			catch(Exception e)
			{
				// Every failure is logged here, including RestServiceExceptions built below, and
				// the plain throw keeps the original stack trace.
				if (parameters.Logger.LogInternalExceptions)
				    parameters.Logger.LogInfo("[RestClientCallHelper:PerformRestCall] Internal exception: {0}. Call path: {1}", e, callPath);
				throw;
			}
		}

		/// <summary>
		/// Handles the response.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		/// <param name="methodCallAttribute">The method call attribute.</param>
		/// <param name="returnParamType">Type of the return param.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="response">The response.</param>
		/// <returns>The handled response</returns>
		/// <exception cref="Core.Networking.Rest.RestServiceException">
		/// Rest service deserialization error. Null body for method call returning values!
		/// or
		/// Rest service deserialization error. See inner exception!
		/// </exception>
		private object HandleResponse([NotNull] string serviceName, [NotNull] BaseRestMethodAttribute methodCallAttribute, [CanBeNull] Type returnParamType, [NotNull] RestServiceClientCreatorParams parameters, [NotNull] HttpWebResponse response)
		{
			LogExpandedIntState("[RestClientCallHelper:PerformRestCall] GetResponse completed!", parameters);
			// The observer is notified before the status is checked, so it sees error statuses as
			// well as successes.
			if (parameters.ClientCallObserver != null)
			{
				parameters.ClientCallObserver.AfterCall(serviceName, methodCallAttribute.Path, response);
			}

			// Only 200 to 299 counts as success. For example, 204 is deserialized, while a 304
			// reaching this point goes to the error branch.
			if (((int)response.StatusCode) >= 200 && ((int)response.StatusCode) <= 299)
			{
				return ProcessCorrectResponseAndReturnInvocationResult(returnParamType, methodCallAttribute, parameters, response);
			}
			RestServiceExceptionDetails details = DeserializeErrorDetails(response, methodCallAttribute, parameters);
			// The status description is the fallback message and is replaced only by a non-empty
			// message from the error details.
			string message = response.StatusDescription;
			if (details != null && !string.IsNullOrEmpty(details.Message))
			{
				message = details.Message;
			}

			throw new RestServiceException(message, null, response.StatusCode, response.StatusDescription, details);
		}

		/// <summary>
		/// Processes the correct response and returns the invocation result.
		/// </summary>
		/// <param name="returnParamType">Type of the return type.</param>
		/// <param name="methodCallAttribute">The method call attribute.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="response">The response.</param>
		/// <returns>The processed callback return param object</returns>
		/// <exception cref="Core.Networking.Rest.RestServiceException">
		/// Rest service deserialization error. Null body for method call returning values!
		/// or
		/// Rest service deserialization error. See inner exception!
		/// </exception>
		private object ProcessCorrectResponseAndReturnInvocationResult([CanBeNull] Type returnParamType, [NotNull] BaseRestMethodAttribute methodCallAttribute, [NotNull] RestServiceClientCreatorParams parameters, [NotNull] HttpWebResponse response)
		{
			// For void or missing return types the body is never read, and null is returned.
			if (returnParamType == null || returnParamType == typeof(void))
			{
				return null;
			}

			LogExpandedIntState("[RestClientCallHelper:PerformRestCall] Before GetResponseStream", parameters);
			// A byte[] return type gets the raw, decompressed bytes with no serializer involved.
			bool isBinary = returnParamType == typeof(byte[]);
			bool isGzipped = BodyContentHelper.IsContentGzipped(response.ContentEncoding, response.ContentType);
			// ContentLength is -1 when the server sends no length. That value is passed through
			// after the int cast.
			int optimalStreamSize = BodyContentHelper.ComputeOptimialMemoryStreamSize((int)response.ContentLength, isBinary, isGzipped);
			using (Stream responseStream = response.GetResponseStream())
			{
				LogExpandedIntState("[RestClientCallHelper:PerformRestCall] GetResponseStream completed!", parameters);
				if (responseStream == null)
				{
					throw new RestServiceException("Rest service deserialization error. Null body for method call returning values!", response.StatusCode, response.StatusDescription);
				}

				using (var memoryStream = new WriteOnlyOptimizedForFixedSizeMemoryStream(optimalStreamSize))
				{
					try
					{
						// The gzip stream wraps the response stream, so the copy below reads
						// decompressed bytes.
						Stream stream = responseStream;
						if (isGzipped)
						{
							if(parameters.Logger.LogBody)
								parameters.Logger.LogInfo("[RestClientCallHelper:PerformRestCall] Using GZIP!");

							stream = new GZipStream(responseStream, CompressionMode.Decompress);
						}

						stream.Copy(memoryStream);

						object result;
						if (isBinary)
						{
							// A copied array is used here because the memory stream is disposed
							// when this block exits.
							result = memoryStream.ToNewArrayValidAfterStreamIsClosed();
						}
						else
						{
							result = _bodySerializer.Deserialize(memoryStream, response.Headers["Content-Type"], new BodySerializerParameters(returnParamType, methodCallAttribute.ResponseFormat, methodCallAttribute.JsonDateTimeFormat, methodCallAttribute.JsonDecimalFormat, methodCallAttribute.JsonNullValueHandling));
						}

						LogExpandedIntState("[RestClientCallHelper:PerformRestCall] Call ended.", parameters);
						return result;
					}
					catch (Exception e2)
					{
						// On any copy or deserialization failure, the buffered bytes are decoded
						// as UTF-8 for diagnostics. If decoding fails, the body stays empty.
						string body = string.Empty;
						int length = (int)memoryStream.Length;
						if (length > 0)
						{
							try
							{
								// The raw buffer is read before the using block disposes the
								// stream, and only the first length bytes are decoded.
								body = Encoding.UTF8.GetString(memoryStream.GetBufferValidOnlyIfStreamIsAlive(), 0, length);
							}
							catch (Exception)
							{
							}
						}

						var jsonExceptionDetails = new RestServiceExceptionDetails(e2);
						// The captured body is stored under BODY, next to the details built from
						// the exception.
						jsonExceptionDetails["BODY"] = body;
						throw new RestServiceException("Rest service deserialization error. See inner exception!", e2, response.StatusCode, response.StatusDescription, jsonExceptionDetails);
					}
				}
			}
		}

		/// <summary>
		/// Creates the web exception.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		/// <param name="methodCallAttribute">The method call attribute.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="e">The WebException with the response.</param>
		/// <returns>The RestServiceException</returns>
		[NotNull]
		private RestServiceException CreateWebException([NotNull] string serviceName, [NotNull] BaseRestMethodAttribute methodCallAttribute, [NotNull] RestServiceClientCreatorParams parameters, [NotNull] WebException e)
		{
			WebResponse response = e.Response;

			// These defaults apply when no HTTP status is available, so such failures are reported
			// as 500 with an explanatory description.
			HttpStatusCode httpStatus = HttpStatusCode.InternalServerError;
			string httpDecription = "No HTTP response found! Using default status!";
			// The real status and the observer notification apply only to protocol errors, meaning
			// the server answered with an error status.
			if (e.Status == WebExceptionStatus.ProtocolError)
			{
				var httpResponse = e.Response as HttpWebResponse;
				if (httpResponse != null)
				{
					httpStatus = httpResponse.StatusCode;
					httpDecription = httpResponse.StatusDescription;
					if (parameters.ClientCallObserver != null)
					{
						parameters.ClientCallObserver.AfterCall(serviceName, methodCallAttribute.Path, httpResponse);
					}
				}
			}
			RestServiceExceptionDetails jsonExceptionDetails = null;

			// Error details are read from any HTTP response attached to the exception, even when
			// the status is not ProtocolError.
			var webResponse = response as HttpWebResponse;
			if (webResponse != null)
			{
				jsonExceptionDetails = DeserializeErrorDetails(webResponse, methodCallAttribute, parameters);
			}

			string message = httpDecription;
			if (jsonExceptionDetails != null && !string.IsNullOrEmpty(jsonExceptionDetails.Message))
			{
				message = jsonExceptionDetails.Message;
			}

			// The response is closed after its body has been read. A failure while closing is
			// ignored so that the original error is still reported.
			try
			{
				e.Response.Close();
			}
			catch (Exception)
			{
			}

			// The original WebException becomes the inner exception, while status and description
			// come from the values chosen above.
			return new RestServiceException(message, e, httpStatus, httpDecription, jsonExceptionDetails);
		}

		/// <summary>
		/// Gets the response
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="webRequest">The web request.</param>
		/// <returns>The http web response</returns>
		[NotNull]
		private HttpWebResponse GetResponse([NotNull] RestServiceClientCreatorParams parameters, [NotNull] HttpWebRequest webRequest)
		{
			// In synchronous mode no extra timeout wait happens here.
			if (!parameters.UseAsyncCalls)
			{
				return (HttpWebResponse)webRequest.GetResponse();
			}
			IAsyncResult asyncRes;
			// On Mono with a synchronization context, BeginGetResponse is started from a
			// thread-pool thread. The caller blocks until the start has completed or failed.
			if (IsMono && SynchronizationContext.Current != null)
			{
				asyncRes = null;
				Exception threadException = null;
				// An AutoResetEvent resets itself after releasing WaitOne, so the same per-thread
				// instance can be reused for later calls.
				AutoResetEvent synchWaitEvent = _monoAsyncGetResponseAutoResetEvent ?? (_monoAsyncGetResponseAutoResetEvent = new AutoResetEvent(false));
				ThreadPool.QueueUserWorkItem(state =>
				                             {
				                                 try
				                                 {
				                                     // The result is written from the pool thread and
				                                     // read on the caller after WaitOne, which orders the
				                                     // write before the read.
				                                     asyncRes = webRequest.BeginGetResponse(null, null);
				                                 }
				                                 catch (Exception e)
				                                 {
				                                     threadException = e;
				                                 }
				                                 synchWaitEvent.Set();
				                             });

				synchWaitEvent.WaitOne();
				if (threadException != null)
				{
					// The start-up exception is rethrown on the calling thread, so
					// PerformRestCall's handlers see it.
					throw threadException;
				}
			}
			else
			{
				asyncRes = webRequest.BeginGetResponse(null, null);
			}

			// Timeout is in milliseconds, and null falls back to 100000 ms. For example, with
			// Timeout = 5000 and no reply, the wait returns false after 5 seconds.
			if (asyncRes.AsyncWaitHandle.WaitOne(parameters.Timeout ?? 100000, false))
			{
				return (HttpWebResponse)webRequest.EndGetResponse(asyncRes);
			}
			try
			{
				// The request is aborted so it does not keep running after the caller gives up.
				// Errors from the abort are ignored.
				webRequest.Abort();
			}
			catch (Exception)
			{
			}
			// This exception has no Response, so PerformRestCall rethrows it as is instead of
			// converting it.
			throw new WebException("The request timed out", WebExceptionStatus.Timeout);
		}

		/// <summary>
		/// Deserializes the error details.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <param name="methodCallAttribute">The method call attribute.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>The error details</returns>
		[CanBeNull]
		private RestServiceExceptionDetails DeserializeErrorDetails([NotNull] HttpWebResponse response, [NotNull] BaseRestMethodAttribute methodCallAttribute,[NotNull] RestServiceClientCreatorParams parameters)
		{
			// The body is buffered the same way as on the success path, but it is always treated
			// as non-binary.
			bool isGzipped = BodyContentHelper.IsContentGzipped(response.ContentEncoding, response.ContentType);
			int optimalStreamSize = BodyContentHelper.ComputeOptimialMemoryStreamSize((int)response.ContentLength, false, isGzipped);
			RestServiceExceptionDetails deserializedErrorDetails = null;
			using (Stream responseStream = response.GetResponseStream())
			{
				using (var memoryStream = new WriteOnlyOptimizedForFixedSizeMemoryStream(optimalStreamSize))
				{
					// A null stream leaves the details null, and the caller then falls back to the
					// status description.
					if (responseStream != null)
					{
						try
						{
							Stream stream = responseStream;
							if (isGzipped)
							{
								if (parameters.Logger.LogBody)
									parameters.Logger.LogInfo("[RestClientCallHelper:DeserializeErrorDetails] Using GZIP!");

								stream = new GZipStream(responseStream, CompressionMode.Decompress);
							}

							stream.Copy(memoryStream);
							try
							{
								// The error body is deserialized into RestServiceExceptionDetails,
								// using the method's response format and JSON settings.
								deserializedErrorDetails = (RestServiceExceptionDetails)_bodySerializer.Deserialize(memoryStream, response.Headers["Content-Type"], new BodySerializerParameters(typeof(RestServiceExceptionDetails), methodCallAttribute.ResponseFormat, methodCallAttribute.JsonDateTimeFormat, methodCallAttribute.JsonDecimalFormat, methodCallAttribute.JsonNullValueHandling));
							}
							catch (Exception e)
							{
								string body; 
								try
								{
									// Strict UTF-8 throws on invalid bytes, so binary or otherwise
									// non-UTF-8 bodies end up as an empty string plus a logged
									// error.
									var utf8NoBomStrictEncoding = new UTF8Encoding(false, true);
									body = utf8NoBomStrictEncoding.GetString(memoryStream.GetBufferValidOnlyIfStreamIsAlive(), 0, (int)memoryStream.Length);
								}
								catch
								{
									Log.Instance.LogError("[RestClientCallHelper:DeserializeErrorDetails] Invalid error message encoding");
									body = string.Empty;
								}

								// Unless non-plain-text messages are allowed, HTML or XML bodies
								// are logged and dropped. Content types must match exactly, so
								// "text/html; charset=utf-8" is dropped only if ContainsHtmlTags
								// flags the body.
								if (!parameters.AllowNonPlainTextUnexpectedErrorMessages)
								{
									if (response.ContentType == "text/html"
									    || response.ContentType == "application/xhtml+xml"
									    || response.ContentType == "application/xml"
									    || BodyContentHelper.ContainsHtmlTags(body))
									{
										// When the logger's Encryption flag is set, the dropped
										// body is logged only as an EncryptedString.
										if (parameters.Logger.Encryption)
											body = new Core.Tools.Cryptography.EncryptedString(body).ToString();

										Log.Instance.LogError("[RestClientCallHelper:DeserializeErrorDetails] Unsupported error format: {0} {1}", response.ContentType,
										                      body);
										body = string.Empty;
									}
								}

								// The fallback details carry the body text as their message, with
								// the deserialization failure nested under InnerException.
								deserializedErrorDetails = new RestServiceExceptionDetails(body);
								deserializedErrorDetails["InnerException"] = new RestServiceExceptionDetails(e);
							}
						}
						catch
						{
						}
					}
				}
			}

			// The result is null when there was no stream or when reading it failed, because the
			// outer catch swallows copy errors.
			return deserializedErrorDetails;
		}

		/// <summary>
		/// Logs the state of the expanded int.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		/// <param name="parameters">The parameters.</param>
		private void LogExpandedIntState( [NotNull] string msg,  [NotNull] RestServiceClientCreatorParams parameters)
		{
			// The message is written through Log.Instance, but only when the per-client logger's
			// LogExpandedInternalState flag is set.
			if (parameters.Logger.LogExpandedInternalState )
			    Log.Instance.LogInfo(msg);
		}
	}
}
