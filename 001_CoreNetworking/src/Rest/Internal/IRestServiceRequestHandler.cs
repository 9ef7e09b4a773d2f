/*
 * Dispatches a REST service call by HTTP verb: GET, POST, PUT, DELETE and PATCH each have a
 * handler that takes the same call data and response producer and returns a bool.
 */
using Core.Networking.Rest.Internal.Entities;
using Core.Networking.Servers.Entities;
using Core.Types;

namespace Core.Networking.Rest.Internal
{
    internal interface IRestServiceRequestHandler 
    {
        /// <summary>
        /// Because httpResponse is passed by ref, a handler can assign a new response object, and
        /// the caller then sees it.
        /// </summary>
        bool HandleGet([NotNull] ServiceCallData serviceCallData, [NotNull] IHttpServerResponseProducer responseProducer, [NotNull] ref HttpServerResponse httpResponse);
        bool HandlePost([NotNull] ServiceCallData serviceCallData, [NotNull] IHttpServerResponseProducer responseProducer, [NotNull] ref HttpServerResponse httpResponse);
        bool HandlePut([NotNull] ServiceCallData serviceCallData, [NotNull] IHttpServerResponseProducer responseProducer, [NotNull] ref HttpServerResponse httpResponse);
        bool HandleDelete([NotNull] ServiceCallData serviceCallData, [NotNull] IHttpServerResponseProducer responseProducer, [NotNull] ref HttpServerResponse httpResponse);
        bool HandlePatch([NotNull] ServiceCallData serviceCallData, [NotNull] IHttpServerResponseProducer responseProducer, [NotNull] ref HttpServerResponse httpResponse);
    }
}
