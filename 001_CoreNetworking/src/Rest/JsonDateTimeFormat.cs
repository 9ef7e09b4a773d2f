/*
 * Lists the choices between ISO and Microsoft styles for JSON dates.
 */
namespace Core.Networking.Rest
{
  public enum JsonDateTimeFormat
  {
    Iso,
    Microsoft,
  }
}
