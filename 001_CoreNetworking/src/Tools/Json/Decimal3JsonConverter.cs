/*
 * Converts Decimal3 through the fixed-decimal converter; JSON null or an empty string cannot
 * become a Decimal3 and throws JsonSerializationException.
 */
namespace Core.Tools.Json
{
  using Core.Types;
  using Newtonsoft.Json;

  public class Decimal3JsonConverter : FixedDecimalJsonConverter<Decimal3>
  {
    protected override decimal? ToDecimal(Decimal3 value)
    {
      return value;
    }

    protected override Decimal3 FromDecimal(decimal? value)
    {
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal3 cannot be null");
      }
      return (Decimal3)value.Value;
    }
  }
}
