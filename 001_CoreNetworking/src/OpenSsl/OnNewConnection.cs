/*
 * Callback given the stream of a new connection; DummyOpenSslServer invokes it.
 */
namespace Core.Networking.OpenSsl
{
  public delegate void OnNewConnection(NetStreamBase connectionStream);
}
