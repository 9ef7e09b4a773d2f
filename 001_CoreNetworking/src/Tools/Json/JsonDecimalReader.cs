namespace Core.Tools.Json
{
  using System;
  using System.Globalization;
  using Newtonsoft.Json;

  /// <summary>
  /// Reads a decimal written as a JSON number or as a string; null for a JSON null or an empty
  /// string.
  /// </summary>
  internal static class JsonDecimalReader
  {
    public static decimal? Read(JsonReader reader)
    {
      if (reader.TokenType == JsonToken.Null)
      {
        return null;
      }
      string text = reader.Value as string;
      if (text != null)
      {
        return text.Length == 0 ? (decimal?)null : decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
      }
      return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
    }
  }
}
