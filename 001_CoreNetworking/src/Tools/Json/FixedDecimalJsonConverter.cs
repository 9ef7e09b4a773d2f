namespace Core.Tools.Json
{
  using System;
  using System.Globalization;
  using Newtonsoft.Json;

  /// <summary>
  /// Writes a fixed-place decimal as a JSON number (or null); reads it from a number, a string or
  /// null. Subclasses convert between their type and decimal.
  /// </summary>
  public abstract class FixedDecimalJsonConverter<T> : JsonConverter<T>
  {
    protected abstract decimal? ToDecimal(T value);

    protected abstract T FromDecimal(decimal? value);

    public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
    {
      decimal? number = ToDecimal(value);
      if (number.HasValue)
      {
        writer.WriteValue(number.Value);
      }
      else
      {
        writer.WriteNull();
      }
    }

    public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      string text = reader.Value as string;
      if (reader.TokenType == JsonToken.Null || text == string.Empty)
      {
        return FromDecimal(null);
      }
      return FromDecimal(text != null
        ? decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture)
        : Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture));
    }
  }
}
