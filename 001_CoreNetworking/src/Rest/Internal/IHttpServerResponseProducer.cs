/*
 * Builds the server response, passed by reference, from a received request and a service result,
 * returning a success flag.
 */
namespace Core.Networking.Rest.Internal
{
  using Core.Networking.Rest.Internal.Entities;
  using Core.Networking.Servers.Entities;

  internal interface IHttpServerResponseProducer
  {
    bool ProduceResponse(
      ReceivedHttpRequest receivedHttpRequest, RestServiceResult restServiceResult, ref HttpServerResponse serverResponse);
  }
}
