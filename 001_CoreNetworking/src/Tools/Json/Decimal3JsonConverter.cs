namespace Core.Tools.Json
{
  using System;
  using Core.Types;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a Decimal3 as a JSON number; reads it from a number or a string.
  /// </summary>
  public class Decimal3JsonConverter : JsonConverter<Decimal3>
  {
    public override void WriteJson(JsonWriter writer, Decimal3 value, JsonSerializer serializer)
    {
      writer.WriteValue((decimal)value);
    }

    public override Decimal3 ReadJson(JsonReader reader, Type objectType, Decimal3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      decimal? value = JsonDecimalReader.Read(reader);
      if (!value.HasValue)
      {
        throw new JsonSerializationException("A Decimal3 cannot be null");
      }
      return (Decimal3)value.Value;
    }
  }
}
