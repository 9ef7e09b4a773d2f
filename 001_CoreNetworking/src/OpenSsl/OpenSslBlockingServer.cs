/*
 * Puts each connection stream the base server reports into a BlockingQueue, from which callers
 * take them one at a time with GetConnection; it uses the AtTheEnd accept strategy.
 */
namespace Core.Networking.OpenSsl
{
  using Core.Multithreading;

  public class OpenSslBlockingServer : BaseOpenSslSocketServer
  {
    private readonly BlockingQueue<NetStreamBase> queue;

    public OpenSslBlockingServer(OpenSslServerContext context, int port)
      : base(context, port, BeginAcceptSocketStrategy.AtTheEnd)
    {
      this.queue = new BlockingQueue<NetStreamBase>();
    }

    public NetStreamBase GetConnection()
    {
      return this.queue.Get();
    }

    protected override void OnHandleConnection(NetStreamBase stream)
    {
      this.queue.Put(stream);
    }
  }
}
