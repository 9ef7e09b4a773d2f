namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal2? as a JSON number or null; reads it from a number, a string or null.
  /// </summary>
  public class OptionalDecimal2JsonConverter : JsonConverter<Decimal2?>
  {
    public override void WriteJson(JsonWriter writer, Decimal2? value, JsonSerializer serializer)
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

    public override Decimal2? ReadJson(JsonReader reader, Type objectType, Decimal2? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      return value.HasValue ? (Decimal2)value.Value : (Decimal2?)null;
    }
  }
}
