namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal4? as a JSON number or null; reads it from a number, a string or null.
  /// </summary>
  public class OptionalDecimal4JsonConverter : JsonConverter<Decimal4?>
  {
    public override void WriteJson(JsonWriter writer, Decimal4? value, JsonSerializer serializer)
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

    public override Decimal4? ReadJson(JsonReader reader, Type objectType, Decimal4? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      return value.HasValue ? (Decimal4)value.Value : (Decimal4?)null;
    }
  }
}
