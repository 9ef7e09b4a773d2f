/*
 * Converts Decimal3? through the fixed-decimal converter; null writes JSON null, and JSON null or
 * an empty string reads back as null.
 */
namespace Core.Tools.Json
{
  using Core.Types;

  public class OptionalDecimal3JsonConverter : FixedDecimalJsonConverter<Decimal3?>
  {
    protected override decimal? ToDecimal(Decimal3? value)
    {
      return value;
    }

    protected override Decimal3? FromDecimal(decimal? value)
    {
      return value.HasValue ? (Decimal3)value.Value : (Decimal3?)null;
    }
  }
}
