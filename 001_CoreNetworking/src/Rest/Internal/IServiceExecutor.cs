/*
 * Reports whether it handles a call path and executes a call, filling the HttpServerResponse
 * passed by reference with help from an IHttpServerResponseProducer.
 */
namespace Core.Networking.Rest.Internal
{
  using Core.Networking.Rest.Internal.Entities;
  using Core.Networking.Servers.Entities;
  using Core.Types;

  internal interface IServiceExecutor
  {
    bool IsMatch([NotNull] string callPath);

    void Execute(
      [NotNull] string callPath,
      [NotNull] ServiceCallData serviceCallData,
      [NotNull] ServiceMethodsServiceDesc serviceDesc,
      [NotNull] IHttpServerResponseProducer responseProducer,
      [NotNull] ref HttpServerResponse httpResponse);
  }
}
