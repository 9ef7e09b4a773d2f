/*
 * Converts Decimal4 through the fixed-decimal converter; JSON null or an empty string cannot
 * become a Decimal4 and throws JsonSerializationException.
 */
namespace Core.Tools.Json
{
  using Core.Types;
  using Newtonsoft.Json;

  public class Decimal4JsonConverter : FixedDecimalJsonConverter<Decimal4>
  {
    protected override decimal? ToDecimal(Decimal4 value)
    {
      return value;
    }

    protected override Decimal4 FromDecimal(decimal? value)
    {
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal4 cannot be null");
      }
      return (Decimal4)value.Value;
    }
  }
}
