using System;
using System.ComponentModel;
using System.Globalization;

namespace Core.Types
{
    /// <summary>
    /// A decimal fixed to 4 places; a value is rounded half away from zero when it is made. As
    /// text it is written and read in the invariant culture.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(FixedDecimalTypeConverter))]
    public struct Decimal4 : IEquatable<Decimal4>
    {
        private const int Places = 4;

        /// <summary>
        /// Zero with the scale of Places; adding it gives a value exactly Places decimals.
        /// </summary>
        private static readonly decimal ScaledZero = new decimal(0, 0, 0, false, Places);

        private readonly decimal value;

        public Decimal4(decimal value)
        {
            this.value = Math.Round(value, Places, MidpointRounding.AwayFromZero) + ScaledZero;
        }

        public static explicit operator Decimal4(decimal value)
        {
            return new Decimal4(value);
        }

        public static implicit operator decimal(Decimal4 value)
        {
            return value.value;
        }

        public static bool operator ==(Decimal4 left, Decimal4 right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(Decimal4 left, Decimal4 right)
        {
            return left.value != right.value;
        }

        public bool Equals(Decimal4 other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is Decimal4 && Equals((Decimal4)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString("F" + Places, CultureInfo.InvariantCulture);
        }
    }
}
