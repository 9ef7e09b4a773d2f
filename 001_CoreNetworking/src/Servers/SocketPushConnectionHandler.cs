using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Core.Networking.Servers.Entities;
using Core.Tools;

namespace Core.Networking.Servers
{
	/// <summary>
	/// Wraps one accepted client socket for push-only use; every socket failure funnels into one
	/// idempotent shutdown that raises OnStopped once.
	/// </summary>
	internal class SocketPushConnectionHandler
	{
		private bool alreadyStopped = false;
		private readonly Socket connection;

		private readonly object syncRoot = new object();

		private readonly Queue<SocketMessage> dataPackets = new Queue<SocketMessage>();

		public SocketPushConnectionHandler(Socket clientSocket)
		{
			this.connection = clientSocket;
			// Incoming data is only received once and never read back here, so a single receive
			// mainly surfaces a peer close or reset.
			var buffer = new SocketBuffer();
			buffer.OnMessageReceived += message =>
			{
				lock (dataPackets)
				{
					dataPackets.Enqueue(message);
				}
			};

			try
			{
				// Starting the receive in the constructor means a dead socket can raise OnStopped
				// before the caller has subscribed to it; the caller checks Stopped after subscribing.
				this.connection.BeginReceive(buffer.Buffer, buffer.ReadedBytes, buffer.Buffer.Length - buffer.ReadedBytes,
					SocketFlags.None, OnReceive, buffer);
			}
			catch (SocketException ex)
			{
				LogSocketException(ex);
				Disconnected();
			}
			catch (ObjectDisposedException)
			{
				Disconnected();
			}
		}

		public event EventHandler OnStopped;

		public void PushData(byte[] data)
		{
			// The header carries the payload length; the second value is always zero on this path.
			PushData(new SocketMessageHeader(data.Length, 0), data);
		}

		public void Stop()
		{
			try
			{
				var remoteEndPoint = (IPEndPoint) connection.RemoteEndPoint;
				Log.Instance.LogDebug("PushServer: Closing connection with {0}", remoteEndPoint.Address);
				// Shutting down sending first lets queued outgoing data flush before Close; Close
				// runs in finally even if reading the endpoint or Shutdown throws.
				connection.Shutdown(SocketShutdown.Send);
			}
			catch (ObjectDisposedException)
			{
				// The client closed at the same moment and its socket is closed already; the
				// server's other connections and its listener must still be stopped.
			}
			finally
			{
				connection.Close();
			}
		}

		private void PushData(SocketMessageHeader header, byte[] data)
		{
			try
			{
				var message = new SocketMessage(data, header);
				// Header and body go out in one BeginSend, so a push from another thread cannot come
				// between them.
				connection.BeginSend(new List<ArraySegment<byte>> { new ArraySegment<byte>(message.Header.Header, 0, SocketMessageHeader.Size),
					new ArraySegment<byte>(message.Data, 0, message.DataLength) }, SocketFlags.None, OnSend, null);
			}
			catch (SocketException ex)
			{
				LogSocketException(ex);
				Disconnected();
			}
			catch (ObjectDisposedException)
			{
				Disconnected();
			}
		}

		private void OnReceive(IAsyncResult res)
		{
			try
			{
				// Zero bytes means the client closed its side.
				if (connection.EndReceive(res) == 0)
				{
					Disconnected();
				}
			}
			catch (SocketException ex)
			{
				LogSocketException(ex);
				Disconnected();
			}
			catch (ObjectDisposedException)
			{
				Disconnected();
			}
		}

		private void OnSend(IAsyncResult res)
		{
			try
			{
				connection.EndSend(res);
			}
			catch (SocketException ex)
			{
				LogSocketException(ex);
				Disconnected();
			}
			catch (ObjectDisposedException)
			{
				Disconnected();
			}
		}

		/// <summary>
		/// Guarded by syncRoot and alreadyStopped so concurrent failures from receive and send
		/// callbacks close the socket and raise OnStopped only once. OnStopped is raised outside
		/// the lock, since its listener takes the server's lock.
		/// </summary>
		private void Disconnected()
		{
			lock (syncRoot)
			{
				if (alreadyStopped)
				{
					return;
				}
				alreadyStopped = true;
				connection.Close();
			}
			if (OnStopped != null)
			{
				OnStopped(this, new EventArgs());
			}
		}

		/// <summary>
		/// True once the connection has failed or closed, even before anyone listened to OnStopped.
		/// </summary>
		public bool Stopped
		{
			get
			{
				lock (syncRoot)
				{
					return alreadyStopped;
				}
			}
		}

		private void LogSocketException(SocketException se)
		{
			if (se.SocketErrorCode == SocketError.ConnectionReset)
			{
				IPEndPoint remoteEp = null;
				try
				{
					remoteEp = connection.RemoteEndPoint as IPEndPoint;
				}
				catch (ObjectDisposedException)
				{
					// Stop, or a failing call on another thread, closed the socket already; the
					// reset is logged without its address.
				}
				// RemoteEndPoint may not be an IPEndPoint, so the log falls back to an empty
				// address.
				string ip = (remoteEp != null) ? remoteEp.Address.ToString() : "";
				Log.Instance.LogDebug("PushServer: Connection reset by peer, IP: {0}", ip);
			}
			else
			{
				Log.Instance.LogWarning("PushServer: {0}", se.Message);
			}
		}
	}
}
