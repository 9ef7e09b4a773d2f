using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Nullable variant: null passes through as null in both directions, and values convert as in
	/// the non-nullable Decimal2 handler.
	/// </summary>
	internal class NullableDecimal2BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal?); } }

		public object CastOnDeserialization(object obj)
		{
			var obj2 = (decimal?)obj;
			return !obj2.HasValue
				? null
				: new Decimal2?((Decimal2)obj2.GetValueOrDefault());
		}

		public object CastOnSerialization(object obj)
		{
			var obj2 = (Decimal2?)obj;
			return !obj2.HasValue
				? null
				: new decimal?((decimal)obj2.GetValueOrDefault());
		}
	}
}
