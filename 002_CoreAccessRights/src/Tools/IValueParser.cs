/*
 * Turns a configuration text into a typed value, with one parser class per target type, all behind
 * a single Parse method that returns object. The numeric and date parsers use the invariant
 * culture, so a text such as 1.5 parses the same whatever the machine locale. The bool parser
 * accepts true or false case-insensitively. Failures surface as the framework's FormatException,
 * OverflowException or ArgumentNullException.
 */
namespace Core.AccessRights.Tools
{
  internal interface IValueParser
  {
    object Parse(string value);
  }

  #region Standard kinds

  internal class BoolValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return bool.Parse(value);
    }
  }

  internal class ByteValueParser : IValueParser
  {
    public object Parse(string value)
    {
      // The range is 0 to 255; for example, "300" throws OverflowException.
      return byte.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class ShortValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return short.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class IntValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class LongValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return long.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class FloatValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class DoubleValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class DecimalValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class DateTimeValueParser : IValueParser
  {
    public object Parse(string value)
    {
      return System.DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  internal class StringValueParser : IValueParser
  {
    public object Parse(string value)
    {
      // Null passes through unchanged as null.
      return value;
    }
  }
  #endregion
}
