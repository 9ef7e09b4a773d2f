namespace Core.Tools
{
  using System.IO;

  /// <summary>
  /// A memory stream made with the capacity its content is expected to need, so it is filled
  /// without growing; its buffer is read directly instead of through the stream.
  /// </summary>
  public class WriteOnlyOptimizedForFixedSizeMemoryStream : MemoryStream
  {
    public WriteOnlyOptimizedForFixedSizeMemoryStream(int capacity)
      : base(capacity)
    {
    }

    /// <summary>
    /// A copy of the written bytes, usable after the stream is closed.
    /// </summary>
    public byte[] ToNewArrayValidAfterStreamIsClosed()
    {
      return ToArray();
    }

    /// <summary>
    /// The buffer itself, valid up to Length while the stream is open.
    /// </summary>
    public byte[] GetBufferValidOnlyIfStreamIsAlive()
    {
      return GetBuffer();
    }
  }
}
