/*
 * An exception carrying an HTTP status code, an optional status phrase and a details object for a
 * failed REST call. Constructors without a status default to InternalServerError. Shorter
 * overloads chain to the fullest public constructor of their kind, which builds a
 * RestServiceExceptionDetails from the exception itself. The internal constructor instead stores a
 * details object it is given.
 */
using System;
using System.Net;

namespace Core.Networking.Rest
{
    [Serializable]
    public sealed class RestServiceException : Exception
    {
        public RestServiceException(string message)
            : this(message, HttpStatusCode.InternalServerError, null)
        {
        }

        public RestServiceException(string message, HttpStatusCode httpStatusCode)
            : this(message, httpStatusCode, null)
        {
        }

        public RestServiceException(string message, HttpStatusCode httpStatusCode, string httpStatusPhrase)
            : base(message)
        {
            HttpStatusCode = httpStatusCode;
            HttpStatusPhrase = httpStatusPhrase;
            // Details are created after HttpStatusCode and HttpStatusPhrase are assigned, so both
            // are already set when the details object receives this.
            ServiceErrorDetails = new RestServiceExceptionDetails(this);
        }

        public RestServiceException(string message, Exception innerException)
            : this(message, innerException, HttpStatusCode.InternalServerError, null)
        {
        }

        public RestServiceException(string message, Exception innerException, HttpStatusCode httpStatusCode)
            : this(message, innerException, httpStatusCode, null)
        {
        }

        public RestServiceException(string message, Exception innerException, HttpStatusCode httpStatusCode, string httpStatusPhrase)
            : base(message, innerException)
        {
            HttpStatusCode = httpStatusCode;
            HttpStatusPhrase = httpStatusPhrase;
            ServiceErrorDetails = new RestServiceExceptionDetails(this);
        }

        /// <summary>
        /// The public constructors always create a details object, while this one stores whatever
        /// is passed, null included.
        /// </summary>
        internal RestServiceException(string message, Exception innerException, HttpStatusCode httpStatusCode, string httpStatusPhrase, RestServiceExceptionDetails restServiceExceptionError)
            : base(message, innerException)
        {
            HttpStatusCode = httpStatusCode;
            HttpStatusPhrase = httpStatusPhrase;
            ServiceErrorDetails = restServiceExceptionError;
        }

        /// <summary>
        /// Set only by the constructors. Overloads without a status set InternalServerError.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; private set; }

        /// <summary>
        /// The details of the rest service error, it will be null if the error has been generated locally instead of by the rest service.
        /// </summary>
        public RestServiceExceptionDetails ServiceErrorDetails { get; private set; }
        /// <summary>
        /// Null when the chosen constructor takes no phrase or when null is passed.
        /// </summary>
        public string HttpStatusPhrase { get; private set; }
    }
}
