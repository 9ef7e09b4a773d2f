namespace Core.Tools
{
  using System.IO;

  public static class StreamExtensions
  {
    /// <summary>
    /// Copies the rest of the stream into target.
    /// </summary>
    public static void Copy(this Stream source, Stream target)
    {
      source.CopyTo(target);
    }
  }
}
