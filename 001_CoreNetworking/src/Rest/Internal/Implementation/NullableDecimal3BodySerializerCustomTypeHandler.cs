using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Nullable variant: null passes through as null in both directions, and values convert as in
	/// the non-nullable Decimal3 handler.
	/// </summary>
	internal class NullableDecimal3BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal?); } }

		public object CastOnDeserialization(object obj)
		{
			var obj2 = (decimal?)obj;
			return !obj2.HasValue
				? null
				: new Decimal3?((Decimal3)obj2.GetValueOrDefault());
		}

		public object CastOnSerialization(object obj)
		{
			var obj2 = (Decimal3?)obj;
			return !obj2.HasValue
				? null
				: new decimal?((decimal)obj2.GetValueOrDefault());
		}
	}
}
