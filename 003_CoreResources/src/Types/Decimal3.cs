using System;
using System.ComponentModel;
using System.Globalization;

namespace Core.Types
{
    /// <summary>
    /// A decimal fixed to 3 places; a value is rounded half away from zero when it is made. As
    /// text it is written and read in the invariant culture.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(FixedDecimalTypeConverter))]
    public struct Decimal3 : IEquatable<Decimal3>
    {
        private const int Places = 3;

        /// <summary>
        /// Zero with the scale of Places; adding it gives a value exactly Places decimals.
        /// </summary>
        private static readonly decimal ScaledZero = new decimal(0, 0, 0, false, Places);

        private readonly decimal value;

        public Decimal3(decimal value)
        {
            this.value = Math.Round(value, Places, MidpointRounding.AwayFromZero) + ScaledZero;
        }

        public static explicit operator Decimal3(decimal value)
        {
            return new Decimal3(value);
        }

        public static implicit operator decimal(Decimal3 value)
        {
            return value.value;
        }

        public static bool operator ==(Decimal3 left, Decimal3 right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(Decimal3 left, Decimal3 right)
        {
            return left.value != right.value;
        }

        public bool Equals(Decimal3 other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is Decimal3 && Equals((Decimal3)obj);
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
