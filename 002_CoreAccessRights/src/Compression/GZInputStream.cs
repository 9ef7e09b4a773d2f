using System.IO;
using System.IO.Compression;

namespace Core.Compression
{
    /// <summary>
    /// Reads the gzip data of the stream it wraps as decompressed bytes.
    /// </summary>
    public class GZInputStream : GZipStream
    {
        public GZInputStream(Stream stream) : base(stream, CompressionMode.Decompress)
        {
        }
    }
}
