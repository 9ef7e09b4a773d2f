/*
 * Handler given a non-null request URI and a response passed by ref; returns a bool.
 */
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Servers {

	public delegate bool OnHttpGetRequest([NotNull] string requestUri, ref HttpServerResponse serverResponse);

}
