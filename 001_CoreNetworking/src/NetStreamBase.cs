namespace Core.Networking
{
  using System.IO;

  /// <summary>
  /// A stream over a network connection whose timeouts and blocking mode can be set; each setter
  /// answers whether the setting was applied.
  /// </summary>
  public abstract class NetStreamBase : Stream
  {
    public abstract bool SetSendTimeout(int timeout);

    public abstract bool SetReceiveTimeout(int timeout);

    public abstract bool SetBlockingMode(bool blocking);
  }
}
