/*
 * Accepts socket clients and pushes UTF-8 encoded strings to every open connection, each one
 * wrapped in a SocketPushConnectionHandler. A new connection joins both the connections list and
 * the OnShutdown event, and leaves both when its handler reports that it stopped. If an initial
 * message is set, a new connection receives it first. Stopping the server raises OnShutdown, which
 * stops each handler still subscribed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Core.Tools;

namespace Core.Networking.Servers
{
	public class SocketStringPushServer : BaseSocketServer
	{
		private readonly List<SocketPushConnectionHandler> connections = new List<SocketPushConnectionHandler>();
		private string initialMessage;
		private readonly object syncRoot = new object();

		public SocketStringPushServer(int port) : base(port, BeginAcceptSocketStrategy.AtTheEnd)
		{
		}

		public void PushStringAndSetAsInitial(string message)
		{
			lock (syncRoot)
			{
				initialMessage = message;
				PushString(message);
			}
		}

		public void PushString(string message)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			List<SocketPushConnectionHandler> copyNewConnections;
			lock (syncRoot)
			{
				// The list is copied under the lock so that handlers can remove themselves from
				// connections through OnStopped while this loop is sending, without changing the
				// list being enumerated.
				copyNewConnections = new List<SocketPushConnectionHandler>(connections);
			}
			foreach (SocketPushConnectionHandler handler in copyNewConnections)
			{
				handler.PushData(bytes);
			}
		}

		internal event Action OnShutdown;

		protected override void OnHandleConnection(Socket clientSocket)
		{
			Log.Instance.LogDebug("PushServer: New connection");
			var pushConnection = new SocketPushConnectionHandler(clientSocket);
			OnShutdown += pushConnection.Stop;
			lock (syncRoot)
			{
				connections.Add(pushConnection);
			}
			EventHandler onStopped = (s, e) =>
			{
				lock (syncRoot)
				{
					OnShutdown -= ((SocketPushConnectionHandler) s).Stop;
					connections.Remove(s as SocketPushConnectionHandler);
				}
			};
			pushConnection.OnStopped += onStopped;
			// A client that failed or closed before the subscription raised OnStopped unheard.
			if (pushConnection.Stopped)
			{
				onStopped(pushConnection, EventArgs.Empty);
			}
			if (!string.IsNullOrEmpty(initialMessage))
			{
				pushConnection.PushData(Encoding.UTF8.GetBytes(initialMessage));
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (OnShutdown != null)
			{
				OnShutdown();
			}
		}
	}
}
