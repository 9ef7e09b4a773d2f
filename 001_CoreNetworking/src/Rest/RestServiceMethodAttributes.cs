using System;
using Core.Types;

namespace Core.Networking.Rest
{
    public abstract class BaseRestMethodAttribute : BaseRestAttribute
    {
        #region Properties

        public string Path { get; set; }

        /// <summary>
        /// Defaults to AutoPreferJson, set in the constructor below.
        /// </summary>
        public WebMessageFormat RequestFormat { get; set; }

        public WebMessageFormat ResponseFormat { get; set; }

        public JsonDateTimeFormat JsonDateTimeFormat { get; set; }

        public JsonDecimalFormat JsonDecimalFormat { get; set; }
        
        public JsonNullValueHandling JsonNullValueHandling { get; set; }

        // According to http://msdn.microsoft.com/en-us/library/system.net.httpwebrequest.timeout.aspx
        // A Time-out value of zero indicates that no time-out period is used and a Time-out value of negative one (-1) indicates an infinite time-out period
        public int ClientCallTimeout { get; set; }

        // According to http://msdn.microsoft.com/en-us/library/system.io.stream.readtimeout.aspx
        // Determines how long the stream will attempt to read before timing out. The length of time the stream will attempt to write before timing out.
        public int ClientCallReadWriteTimeout { get; set; }

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool ClientCallEnforceHttpContentLength { get; set; }

        #endregion

        /// <summary>
        /// These defaults apply to every verb marker; a method only overrides what it sets
        /// explicitly.
        /// </summary>
        protected BaseRestMethodAttribute()
        {
            RequestFormat = WebMessageFormat.AutoPreferJson;
            ResponseFormat = WebMessageFormat.AutoPreferJson;
            JsonDateTimeFormat = JsonDateTimeFormat.Iso;
            JsonDecimalFormat = JsonDecimalFormat.AsNumericValue;
            JsonNullValueHandling = JsonNullValueHandling.Include;
            ClientCallTimeout = -1;
            ClientCallReadWriteTimeout = -1;
            ClientCallEnforceHttpContentLength = false;
        }
    }

    /// <summary>
    /// Each verb marker allows one use per method and is not inherited by overriding methods.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RestGetMethodAttribute : BaseRestMethodAttribute
    {
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RestPostMethodAttribute : BaseRestMethodAttribute
    {
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RestPutMethodAttribute : BaseRestMethodAttribute
    {
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RestDeleteMethodAttribute : BaseRestMethodAttribute
    {
    }

    /// <summary>
    /// No branch for PATCH exists in RestHttpRequestHandler, so incoming PATCH requests get the bad
    /// request reply.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class RestPatchMethodAttribute : BaseRestMethodAttribute
    {
    }
}
