namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal4 as a JSON number; reads it from a number or a string.
  /// </summary>
  public class Decimal4JsonConverter : JsonConverter<Decimal4>
  {
    public override void WriteJson(JsonWriter writer, Decimal4 value, JsonSerializer serializer)
    {
      writer.WriteValue((decimal)value);
    }

    public override Decimal4 ReadJson(JsonReader reader, Type objectType, Decimal4 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal4 cannot be null");
      }
      return (Decimal4)value.Value;
    }
  }
}
