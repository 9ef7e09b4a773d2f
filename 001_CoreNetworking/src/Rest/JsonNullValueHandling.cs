/*
 * Lists whether null values are written into JSON or left out.
 */
namespace Core.Networking.Rest
{
  public enum JsonNullValueHandling
  {
    Include,
    DoNotSerialize
  }
}
