/*
 * Turns Decimal2, Decimal3 and Decimal4 into their invariant text and back for code that goes
 * through TypeDescriptor. The rounding is done by the struct's own constructor, so parsing "1.005"
 * for Decimal2 yields 1.01.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Core.Types
{
    /// <summary>
    /// Converts Decimal2, Decimal3 and Decimal4 to and from their text, so that they travel as
    /// text (query values, JSON strings) like the other simple types.
    /// </summary>
    public class FixedDecimalTypeConverter : TypeConverter
    {
        /// <summary>
        /// The struct being converted. TypeDescriptor passes it to this constructor, because the
        /// TypeConverter attribute on each struct names this converter.
        /// </summary>
        private readonly Type type;

        public FixedDecimalTypeConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            // NumberStyles.Number accepts a sign and "," group separators but no exponent, so
            // "1,234.5" parses as 1234.5 and "1e3" throws FormatException.
            return Activator.CreateInstance(type, decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
