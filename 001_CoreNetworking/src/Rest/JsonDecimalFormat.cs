/*
 * Lists whether decimals are written as JSON strings or numbers.
 */
namespace Core.Networking.Rest
{
  public enum JsonDecimalFormat
  {
    LegacyAsStringValue,
    AsNumericValue,
  }
}
