/*
 * Hooks around a client call: BeforeCall sees the outgoing HttpWebRequest, AfterCall the
 * HttpWebResponse.
 */
namespace Core.Networking.Rest
{
  using System.Net;

  public interface IClientCallObserver
  {
    void BeforeCall(string urlServiceName, string urlMethodName, HttpWebRequest webRequest);
    void AfterCall(string urlServiceName, string urlMethodName, HttpWebResponse response);
  }
}
