using System;
using System.Globalization;
using System.IO;
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Servers.Entities;
using Core.Networking.Servers.Internal;
using Core.Tools;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Default http server response producer
	/// </summary>
	internal class DefaultHttpServerResponseProducer : IHttpServerResponseProducer
	{
		private readonly IBodySerializer _bodySerializer;

		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultHttpServerResponseProducer"/> class.
		/// </summary>
		/// <param name="bodySerializer">The body serializer.</param>
		public DefaultHttpServerResponseProducer(IBodySerializer bodySerializer)
		{
			_bodySerializer = bodySerializer;
		}

		/// <summary>
		/// Produces the response.
		/// </summary>
		/// <param name="receivedHttpRequest">The received HTTP request.</param>
		/// <param name="restServiceResult">The result object, produced by service inovaction.</param>
		/// <param name="serverResponse">The server response.</param>
		/// <returns>If true, the response was filled and no exception handling or OnHttpCallEnd object call should be performed on it. False for continuing request processing.</returns>
		public bool ProduceResponse(ReceivedHttpRequest receivedHttpRequest, RestServiceResult restServiceResult, ref HttpServerResponse serverResponse)
		{
			// Any stream left on the response is disposed here because its content is about to be
			// replaced; the old stream would otherwise stay open.
			if(serverResponse.DataStream != null)
			{
				serverResponse.DataStream.Dispose();
			}

			string accept = string.Empty;
			if(receivedHttpRequest.Headers.ContainsKey("accept"))
			{
				accept = receivedHttpRequest.Headers["accept"];
			}
			// The capitalised "Accept" key is checked last, so if the headers hold both spellings,
			// its value wins over the lowercase one.
			if(receivedHttpRequest.Headers.ContainsKey("Accept"))
			{
				accept = receivedHttpRequest.Headers["Accept"];
			}

			// Default response settings are applied before the body headers are added. With a null
			// result, only these defaults and the status are set, and the response gets no body,
			// content type or length.
			DefaultHttpServerResponseSetterHelper.Set(ref serverResponse);

			if(restServiceResult.Result != null)
			{
				SerializationResult serialized = _bodySerializer.Serialize(restServiceResult.Result,
				                                                           accept,
				                                                           new BodySerializerParameters(restServiceResult.Result.GetType(),
				                                                                                        restServiceResult.ResultFormat,
																										restServiceResult.JsonDateTimeFormat,
																										restServiceResult.JsonDecimalFormat,
					                                                                                    restServiceResult.JsonNullValueHandling));

				// The body is sent as bytes, so any format other than Json or Binary falls back to
				// the XML content type.
				serverResponse.DataStream = new MemoryStream(serialized.Data);
				string contentType = "application/xml; charset=utf-8";
				if(serialized.Format == SerializationResult.SerializedFormat.Json)
				{
					contentType = "application/json; charset=utf-8";
				}
				else if(serialized.Format == SerializationResult.SerializedFormat.Binary)
				{
					contentType = "application/octet-stream";
				}
					
				serverResponse.Headers.Add("Content-Type", contentType);
				// The Content-Length value is the byte count of the serialized data, not a
				// character count. Invariant culture keeps the number free of culture-specific
				// digits or separators.
				serverResponse.Headers.Add("Content-Length", serialized.Data.Length.ToString(CultureInfo.InvariantCulture));

				serverResponse.DataStream.Position = 0;
			}

			DefaultHttpServerResponseHelper.SetStatus(restServiceResult.HttpStatus, restServiceResult.HttpStatusPhrase, ref serverResponse);
			// The method always returns true, so the caller treats the response as complete and
			// skips its own further handling.
			return true;
		}
	}
}
