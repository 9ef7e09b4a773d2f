using System;
using System.Net;
using System.Net.Sockets;
using Core.Tools;

namespace Core.Networking.Servers
{
	/// <summary>
	/// Base class for plain socket servers, the twin of BaseOpenSslSocketServer: it listens on a
	/// port and hands each accepted socket to OnHandleConnection, which then owns it.
	/// </summary>
	public abstract class BaseSocketServer
	{
		private readonly TcpListener listener;
		private readonly BeginAcceptSocketStrategy acceptSocketStrategy;

		protected BaseSocketServer(int port, BeginAcceptSocketStrategy acceptSocketStrategy)
		{
			listener = new TcpListener(IPAddress.Any, port);
			this.acceptSocketStrategy = acceptSocketStrategy;
		}

		protected abstract void OnHandleConnection(Socket socket);

		/// <summary>
		/// Start listening from specified port.
		/// </summary>
		public void StartServerLoop()
		{
			listener.Start();
			listener.BeginAcceptSocket(OnConnectionHandler, null);
		}

		/// <summary>
		/// Stop server; OnStop runs before the listener stops.
		/// </summary>
		public void Stop()
		{
			try
			{
				OnStop();
				listener.Stop();
			}
			catch (SocketException e) when (e.SocketErrorCode != SocketError.OperationAborted)
			{
				Log.Instance.LogWarning(e.Message);
			}
		}

		protected virtual void OnStop()
		{
		}

		/// <summary>
		/// Each completed accept queues the next one, before handling the connection
		/// (AtTheBeginning) or after it (AtTheEnd); a stopped listener ends the loop.
		/// </summary>
		private void OnConnectionHandler(IAsyncResult iar)
		{
			Socket socket;
			try
			{
				socket = listener.EndAcceptSocket(iar);
			}
			catch (SocketException e) when (e.SocketErrorCode != SocketError.OperationAborted)
			{
				Log.Instance.LogWarning("[BaseSocketServer:EndAcceptSocket]: {0}", e.Message);
				AcceptNext();
				return;
			}
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
			{
				// The stopped listener completes the pending accept this way.
				return;
			}

			if (acceptSocketStrategy == BeginAcceptSocketStrategy.AtTheBeginning)
				AcceptNext();

			OnHandleConnection(socket);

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

		public enum BeginAcceptSocketStrategy
		{
			AtTheBeginning,
			AtTheEnd
		}
	}
}
