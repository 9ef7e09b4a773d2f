/*
 * Packs a service call's outcome with everything the response producer needs to write it. The
 * outcome is the returned value or a RestServiceException, plus the method attribute's response
 * format and JSON settings and the HTTP status. ServiceExecutor builds one for each call and hands
 * it straight to ProduceResponse.
 */
using System.Net;

namespace Core.Networking.Rest.Internal.Entities {

	/// <summary>
	/// What a service call gave back and how the response writes it.
	/// </summary>
	internal class RestServiceResult {

		public RestServiceResult( object result, WebMessageFormat resultFormat, JsonDateTimeFormat jsonDateTimeFormat, JsonDecimalFormat jsonDecimalFormat,
								  JsonNullValueHandling jsonNullValueHandling, HttpStatusCode httpStatus, string httpStatusPhrase ) {
			Result = result;
			ResultFormat = resultFormat;
			JsonDateTimeFormat = jsonDateTimeFormat;
			JsonDecimalFormat = jsonDecimalFormat;
			JsonNullValueHandling = jsonNullValueHandling;
			HttpStatus = httpStatus;
			HttpStatusPhrase = httpStatusPhrase;
		}

		public object Result { get; private set; }
		public WebMessageFormat ResultFormat { get; private set; }
		public JsonDateTimeFormat JsonDateTimeFormat { get; private set; }
		public JsonDecimalFormat JsonDecimalFormat { get; private set; }
		public JsonNullValueHandling JsonNullValueHandling { get; private set; }
		public HttpStatusCode HttpStatus { get; private set; }
		/// <summary>
		/// Null for successful calls and for 500 answers; only a caught RestServiceException
		/// supplies a phrase.
		/// </summary>
		public string HttpStatusPhrase { get; private set; }
	}

}
