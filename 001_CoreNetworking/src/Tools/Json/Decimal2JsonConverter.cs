namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal2 as a JSON number; reads it from a number or a string.
  /// </summary>
  public class Decimal2JsonConverter : JsonConverter<Decimal2>
  {
    public override void WriteJson(JsonWriter writer, Decimal2 value, JsonSerializer serializer)
    {
      writer.WriteValue((decimal)value);
    }

    public override Decimal2 ReadJson(JsonReader reader, Type objectType, Decimal2 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal2 cannot be null");
      }
      return (Decimal2)value.Value;
    }
  }
}
