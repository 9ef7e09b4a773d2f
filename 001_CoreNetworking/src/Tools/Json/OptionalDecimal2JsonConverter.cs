/*
 * Converts Decimal2? through the fixed-decimal converter; null writes JSON null, and JSON null or
 * an empty string reads back as null.
 */
namespace Core.Tools.Json
{
  using Core.Types;

  public class OptionalDecimal2JsonConverter : FixedDecimalJsonConverter<Decimal2?>
  {
    protected override decimal? ToDecimal(Decimal2? value)
    {
      return value;
    }

    protected override Decimal2? FromDecimal(decimal? value)
    {
      return value.HasValue ? (Decimal2)value.Value : (Decimal2?)null;
    }
  }
}
