/*
 * Collects the settings for creating a REST service client: timeouts, HTTP and connection flags,
 * compression, an optional call observer and a nested LoggerParams object. Clone makes an editable
 * copy of one set, so it can be changed for a single call while the shared original stays as it
 * is.
 */
using Core.Types;
namespace Core.Networking.Rest
{
public class RestServiceClientCreatorParams
    {
        /// <summary>
        /// Defaults are Expect100Continue and UseAsyncCalls true, every other flag false,
        /// compression None and both timeouts null. Logger always gets a fresh object here, so it
        /// is never null.
        /// </summary>
        public RestServiceClientCreatorParams()
        {
            Logger = new LoggerParams();
            EnforceHttpContentLength = false;
            KeepAlive = false;
            Expect100Continue = true;
            UseAsyncCalls = true;
            AllowNonPlainTextUnexpectedErrorMessages = false;
            Compression = CompressionAlgorithm.None;
        }

        [CanBeNull]
        public IClientCallObserver ClientCallObserver { get; set; }

        public bool XmlIgnoreNamespaces { get; set; }

        public int? Timeout { get; set; }

        public int? ReadWriteTimeout { get; set; }

        public bool EnforceHttpContentLength { get; set; }

        public bool KeepAlive { get; set; }

        public bool Expect100Continue { get; set; }

        public bool UseAsyncCalls { get; set; }

        public bool AllowNonPlainTextUnexpectedErrorMessages { get; set; }

        /// <summary>
        /// The private setter means outside code changes logging flags on the existing object
        /// instead of replacing it.
        /// </summary>
        [NotNull]
        public LoggerParams Logger { get; private set; }

        public CompressionAlgorithm Compression { get; set; }

        /// <summary>
        /// Creates a copy of this instance (deep-copy)
        /// </summary>
        /// <returns></returns>
        [NotNull]
        public RestServiceClientCreatorParams Clone()
        {
            // Logger is cloned, so edits to the copy's logging flags stay separate.
            // ClientCallObserver is copied as the same reference, so both instances share it. The
            // constructor runs first, and the fresh Logger it creates is then replaced by the
            // clone.
            return new RestServiceClientCreatorParams
            {
                Compression = Compression,
                ClientCallObserver = ClientCallObserver,
                XmlIgnoreNamespaces = XmlIgnoreNamespaces,
                Timeout = Timeout,
                ReadWriteTimeout = ReadWriteTimeout,
                EnforceHttpContentLength = EnforceHttpContentLength,
                KeepAlive = KeepAlive,
                Expect100Continue = Expect100Continue,
                UseAsyncCalls = UseAsyncCalls,
                AllowNonPlainTextUnexpectedErrorMessages = AllowNonPlainTextUnexpectedErrorMessages,
                Logger = Logger.Clone(),
            };
        }
    }
}
