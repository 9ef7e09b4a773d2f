using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	/// <summary>
	/// Nullable variant: null passes through as null in both directions, and values convert as in
	/// the non-nullable Decimal4 handler.
	/// </summary>
	internal class NullableDecimal4BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal?); } }

		public object CastOnDeserialization(object obj)
		{
			var obj2 = (decimal?)obj;
			return !obj2.HasValue
				? null
				: new Decimal4?((Decimal4)obj2.GetValueOrDefault());
		}

		public object CastOnSerialization(object obj)
		{
			var obj2 = (Decimal4?)obj;
			return !obj2.HasValue
				? null
				: new decimal?((decimal)obj2.GetValueOrDefault());
		}
	}
}
