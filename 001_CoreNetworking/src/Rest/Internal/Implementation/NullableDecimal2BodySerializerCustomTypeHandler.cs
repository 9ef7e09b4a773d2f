/*
 * Maps Decimal2? to a decimal? carrier for the body serializer. A null value stays null when cast
 * in either direction.
 */
using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class NullableDecimal2BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal?); } }

		public object CastOnDeserialization(object obj)
		{
			return (Decimal2?)(decimal?)obj;
		}

		public object CastOnSerialization(object obj)
		{
			return (decimal?)(Decimal2?)obj;
		}
	}
}
