/*
 * Hands each connection stream that the base server passes to OnHandleConnection straight to the
 * delegate given at construction, using the AtTheBeginning accept strategy.
 */
namespace Core.Networking.OpenSsl
{
  public class DummyOpenSslServer : BaseOpenSslSocketServer
  {
    private readonly OnNewConnection connectionHandler;

    public DummyOpenSslServer(OpenSslServerContext context, int port, OnNewConnection connectionHandler)
      : base(context, port, BeginAcceptSocketStrategy.AtTheBeginning)
    {
      this.connectionHandler = connectionHandler;
    }

    protected override void OnHandleConnection(NetStreamBase s)
    {
      this.connectionHandler(s);
    }
  }
}
