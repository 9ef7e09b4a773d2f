/*
 * Handler given a non-null received HTTP request and a response passed by ref; returns a bool.
 */
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Servers {

	public delegate bool OnReceivedHttpRequest([NotNull] ReceivedHttpRequest receivedHttpRequest, ref HttpServerResponse serverResponse);

}
