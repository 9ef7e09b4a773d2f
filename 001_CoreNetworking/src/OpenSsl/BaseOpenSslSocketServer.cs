using System;
using System.Net.Sockets;
using Core.Networking.OpenSsl.Exceptions;
using Core.Tools;

namespace Core.Networking.OpenSsl
{
  public abstract class BaseOpenSslSocketServer
  {
    private readonly OpenSslServerContext sslContext;

    private readonly TcpListener listener;
    private readonly BeginAcceptSocketStrategy acceptSocketStrategy;

    #region public methods

    /// <summary>
    /// Main handle method.
    /// </summary>
    /// <param name="s">Ssl server socket stream.</param>
    protected abstract void OnHandleConnection(NetStreamBase s);

    /// <summary>
    /// Base class for OpenSSL based servers.
    /// Trailing Semantic: you just need to inherit this class and implement
    /// OnHandleConnection() virtual method, which (probably in new thread)
    /// reads from NetStreamBase.
    /// </summary>
    /// <param name="sslServerContext">OpenSSL settings, certificates.</param>
    /// <param name="port">IP listen port</param>
    /// <param name="acceptSocketStrategy">Begin accept socket connection before processing last one or after</param>
    /// <exception cref="Exception"> If cannot find listen IP 0.0.0.0</exception>
    protected BaseOpenSslSocketServer(
      OpenSslServerContext sslServerContext,
      int port,
      BeginAcceptSocketStrategy acceptSocketStrategy)
    {
      var ipAddress = System.Net.IPAddress.Parse("0.0.0.0");
      if (ipAddress == null)
        throw new Exception("Cannot find ip 0.0.0.0!");
      listener = new TcpListener(ipAddress, port);
      this.acceptSocketStrategy = acceptSocketStrategy;
      sslContext = sslServerContext;
    }

    /// <summary>
    /// Start listening from specified port.
    /// </summary>
    public void StartServerLoop()
    {
      listener.Start();

      //begin accept in other thread
      listener.BeginAcceptSocket(OnConnectionHandler, null);
    }

    /// <summary>
    /// Stop server.
    /// </summary>
    public void Stop()
    {
      try
      {
        // OnStop runs before listener.Stop() so subclasses can release state while the listener
        // still exists.
        OnStop();
        listener.Stop();
      }
      catch (SocketException e)
      {
        Log.Instance.LogWarning(e.Message);
      }
    }

    #endregion

    #region protected virtual methods

    /// <summary>
    /// OnStop, before listener.Stop() method call.
    /// </summary>
    protected virtual void OnStop()
    {

    }

    #endregion

    #region private methods

    /// <summary>
    /// Connection handle method, with different possible beginAccept strategies.
    /// </summary>
    /// <param name="iar">Async result from listener.</param>
    private void OnConnectionHandler(IAsyncResult iar)
    {
      // Each completed accept must queue the next one, on every path that keeps the server alive,
      // or the listener silently stops taking connections.
      Socket socket;

      try
      {
        // Get the socket that handles the client request. 
        socket = listener.EndAcceptSocket(iar);
      }
      catch (SocketException e) when (e.SocketErrorCode != SocketError.OperationAborted)
      {
        Log.Instance.LogWarning("[BaseOpenSslSocketServer:EndAcceptSocket]: {0}", e.Message);
        // A failed accept still re-arms the listener so one bad client does not end the accept
        // loop.
        AcceptNext();
        return;
      }
      catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
      {
        // Listener.Stop() disposes the socket and completes the pending accept this way (on .NET
        // Core as a SocketException with OperationAborted); returning without re-arming is what
        // ends the loop.
        return;
      }
     
      // AtTheBeginning queues the next accept before this connection is handled, so clients are
      // served concurrently on pool threads.
      if (acceptSocketStrategy == BeginAcceptSocketStrategy.AtTheBeginning)
        AcceptNext();

      //create secure stream
      try
      {
        // The raw socket handle is narrowed to int for the native call; on 64-bit the handle value
        // must fit in 32 bits. The native side owns the descriptor from here and closes it, so
        // the Socket must no longer close it when it is collected.
        IntPtr sslStream = sslContext.GetSslSocketStream((int) socket.Handle);
        socket.SafeHandle.SetHandleAsInvalid();
        // The native side gives no stream when the handshake fails; that client is not handed on.
        if (sslStream == IntPtr.Zero)
          Log.Instance.LogError("[BaseOpenSslSocketServer:GetSslSocketStream]: {0}", DllImport.Instance.OpenSslStreamGetLastOpenSslError());
        else
          // The handler owns the stream from here and disposes it, possibly on another thread.
          OnHandleConnection(new OpenSslStream(sslStream));
      }
      catch (OpenSslAlertException e)
      {
        // Logged only: this runs on a pool thread, where a rethrow would end the process, and the
        // AtTheEnd re-arm below must still run.
        Log.Instance.LogError("[BaseOpenSslSocketServer:OpenSslAlertException]: {0}, AlertDescription: {1}",
                              e.Message, e.AlertDescription);
      }
      catch (InvalidPeerCertifcateException e)
      {
        Log.Instance.LogError("[BaseOpenSslSocketServer:InvalidPeerCertificateException]: {0}, VerifyFailReason: {1}",
                              e.Message, e.VerifyFailReason);
      }

      // AtTheEnd serves one connection at a time: the next accept is queued only after this one
      // has been handled.
      if (acceptSocketStrategy == BeginAcceptSocketStrategy.AtTheEnd)
        AcceptNext();
    }

    /// <summary>
    /// Queues the next accept; a listener that Stop() closed meanwhile throws
    /// InvalidOperationException, which ends the loop.
    /// </summary>
    private void AcceptNext()
    {
      try
      {
        listener.BeginAcceptSocket(OnConnectionHandler, null);
      }
      catch (InvalidOperationException)
      {
      }
    }

    #endregion

    public enum BeginAcceptSocketStrategy
    {
      AtTheBeginning,
      AtTheEnd
    }
  }
}
