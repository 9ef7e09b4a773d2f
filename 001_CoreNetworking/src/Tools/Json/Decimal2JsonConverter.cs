/*
 * Converts Decimal2 through the fixed-decimal converter; JSON null or an empty string cannot
 * become a Decimal2 and throws JsonSerializationException.
 */
namespace Core.Tools.Json
{
  using Core.Types;
  using Newtonsoft.Json;

  public class Decimal2JsonConverter : FixedDecimalJsonConverter<Decimal2>
  {
    protected override decimal? ToDecimal(Decimal2 value)
    {
      return value;
    }

    protected override Decimal2 FromDecimal(decimal? value)
    {
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal2 cannot be null");
      }
      return (Decimal2)value.Value;
    }
  }
}
