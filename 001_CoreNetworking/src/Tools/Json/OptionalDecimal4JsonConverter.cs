/*
 * Converts Decimal4? through the fixed-decimal converter; null writes JSON null, and JSON null or
 * an empty string reads back as null.
 */
namespace Core.Tools.Json
{
  using Core.Types;

  public class OptionalDecimal4JsonConverter : FixedDecimalJsonConverter<Decimal4?>
  {
    protected override decimal? ToDecimal(Decimal4? value)
    {
      return value;
    }

    protected override Decimal4? FromDecimal(decimal? value)
    {
      return value.HasValue ? (Decimal4)value.Value : (Decimal4?)null;
    }
  }
}
