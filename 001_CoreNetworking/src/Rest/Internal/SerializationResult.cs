namespace Core.Networking.Rest.Internal
{
    /// <summary>
    /// A serialized body, its format and, for multipart bodies, the boundary.
    /// </summary>
    internal class SerializationResult
    {
        public enum SerializedFormat
        {
            Json,
            Xml,
            Binary,
            Multipart
        }

        public SerializationResult(byte[] data, SerializedFormat format, string boundary = null)
        {
            Data = data;
            Format = format;
            Boundary = boundary;
        }

        public byte[] Data { get; private set; }
        public SerializedFormat Format { get; private set; }
        public string Boundary { get; private set; }
    }
}
