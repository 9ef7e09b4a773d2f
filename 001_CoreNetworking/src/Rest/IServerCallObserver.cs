/*
 * Callbacks around a service method call: one receives the incoming request, the other the result
 * and response.
 */
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Rest
{
    public interface IServerCallObserver
    {
        void BeforeCall(string urlServiceName, string urlMethodName, [NotNull] ReceivedHttpRequest receivedHttpRequest);
        /// <summary>
        /// The result may be null.
        /// </summary>
        void AfterCall(string urlServiceName, string urlMethodName, [CanBeNull] object result, HttpServerResponse httpResponse);
    }
}
