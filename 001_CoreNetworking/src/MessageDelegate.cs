/*
 * Callback type that takes one text message and returns nothing.
 */
namespace Core.Networking
{
  public delegate void MessageDelegate(string message);
}
