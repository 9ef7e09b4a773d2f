using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Networking.Rest
{
    /// <summary>
    /// The error body a REST server writes and the client reads back, in the method's response
    /// format: the message and, in JSON only, further named entries, such as the exception type or
    /// the details of an inner exception.
    /// </summary>
    [Serializable]
    public class RestServiceExceptionDetails
    {
        [JsonExtensionData]
        private IDictionary<string, object> entries = new Dictionary<string, object>();

        public RestServiceExceptionDetails()
        {
        }

        public RestServiceExceptionDetails(string message)
        {
            Message = message;
        }

        public RestServiceExceptionDetails(Exception exception)
            : this(exception.Message)
        {
            this["ExceptionType"] = exception.GetType().FullName;
            if (exception.InnerException != null)
            {
                this["InnerException"] = new RestServiceExceptionDetails(exception.InnerException);
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// A further entry, or null when there is none.
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value;
                return entries.TryGetValue(key, out value) ? value : null;
            }
            set { entries[key] = value; }
        }
    }
}
