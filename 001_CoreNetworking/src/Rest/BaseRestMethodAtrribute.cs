using System;

namespace Core.Networking.Rest
{
    /// <summary>
    /// General Rest method configuration attribute.
    /// </summary>
    public abstract class BaseRestMethodAtrribute : BaseRestAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRestMethodAtrribute"/> class.
        /// </summary>
        protected BaseRestMethodAtrribute()
        {
            // These defaults are set in the constructor, so every derived attribute starts with
            // them. Named arguments where the attribute is applied are assigned after construction
            // and override them.
            RequestFormat = WebMessageFormat.AutoPreferJson;
            ResponseFormat = WebMessageFormat.AutoPreferJson;

            // Iso is the default; a change here affects every method that does not set its own
            // format.
            JsonDateTimeFormat = JsonDateTimeFormat.Iso;
            // Decimals default to the legacy string form, so changing this default changes the
            // JSON every method sends unless it sets its own value.
            JsonDecimalFormat = JsonDecimalFormat.LegacyAsStringValue;
            // Nulls are written by default, so empty members still appear in the output.
            JsonNullValueHandling = JsonNullValueHandling.Include;

            // Both client timeouts start at -1, and any method that does not set them keeps that
            // value.
            ClientCallTimeout = -1;
            ClientCallReadWriteTimeout = -1;
            // Kept false so a request is not held back until it is fully serialized, which would
            // cost memory and delay the call.
            ClientCallEnforceHttpContentLength = false;
        }

        /// <summary>
        /// Path for the method placed after the path on Controller.
        /// <![CDATA[Example: "People"]]>
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the request format.
        /// </summary>
        /// <value>
        /// The request format.
        /// </value>
        public WebMessageFormat RequestFormat
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the response format.
        /// </summary>
        /// <value>
        /// The response format.
        /// </value>
        public WebMessageFormat ResponseFormat
        {
            get; set;
        }

        /// <summary>
        /// Json DateTime formatting of methods, usefull when communicating west-east.
        /// Iso is used by default - it is universal way to serialize DateTime object.
        /// </summary>
        public JsonDateTimeFormat JsonDateTimeFormat
        {
            get; set;
        }

        /// <summary>
        /// Json decimal formatting, default is legacy string value.
        /// </summary>
        public JsonDecimalFormat JsonDecimalFormat
        {
            get; set;
        }

        /// <summary>
        /// Json NULL values handling, default is to include all values in output.
        /// </summary>
        public JsonNullValueHandling JsonNullValueHandling
        {
            get; set;
        }

        /// <summary>
        /// Client timeout waiting for WCF method call finish in milliseconds.
        /// Default is -1.
        /// </summary>
        public int ClientCallTimeout { get; set; }

        /// <summary>
        /// Client timeout for read/write operations on underlying network stream in milliseconds,
        /// specifies when to stop waiting for WCF method call process if last network activity
        /// is this interval in past.
        /// Default is -1.
        /// </summary>
        public int ClientCallReadWriteTimeout { get; set; }

        /// <summary>
        /// Indicating wheater sent client requests will enlist HttpContentLength. This setting has no
        /// effect when using streaming, when deserializing or server responses. Setting this true will
        /// delay network call until actual request is fully serialized, increasing memory used and
        /// delaying the network call.
        /// Defaults to false.
        /// </summary>
        public bool ClientCallEnforceHttpContentLength { get; set; }
    }
}
