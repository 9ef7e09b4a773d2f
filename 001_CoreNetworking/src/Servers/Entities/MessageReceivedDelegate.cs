/*
 * Callback type that receives one SocketMessage and returns nothing.
 */
using Core.Networking.Servers.Entities;
using System.Net.Sockets;

namespace Core.Networking.Servers.Entities {
    public delegate void MessageReceivedEvent(SocketMessage request);

}
