namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal3? as a JSON number or null; reads it from a number, a string or null.
  /// </summary>
  public class OptionalDecimal3JsonConverter : JsonConverter<Decimal3?>
  {
    public override void WriteJson(JsonWriter writer, Decimal3? value, JsonSerializer serializer)
    {
      if (value.HasValue)
      {
        writer.WriteValue((decimal)value.Value);
      }
      else
      {
        writer.WriteNull();
      }
    }

    public override Decimal3? ReadJson(JsonReader reader, Type objectType, Decimal3? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      return value.HasValue ? (Decimal3)value.Value : (Decimal3?)null;
    }
  }
}
