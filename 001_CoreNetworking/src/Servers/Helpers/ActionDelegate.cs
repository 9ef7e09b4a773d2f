/*
 * Handler for a received HTTP request; the response is passed by ref, so the handler may replace
 * it.
 */
using Core.Networking.Servers.Entities;

namespace Core.Networking.Servers.Helpers {

	public delegate void HttpAction(ReceivedHttpRequest request, ref HttpServerResponse response);

}
