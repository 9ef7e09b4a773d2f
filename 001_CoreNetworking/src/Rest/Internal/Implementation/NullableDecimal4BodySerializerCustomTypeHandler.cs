/*
 * Maps Decimal4? to a decimal? carrier for the body serializer. A null value stays null when cast
 * in either direction.
 */
using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class NullableDecimal4BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal?); } }

		public object CastOnDeserialization(object obj)
		{
			return (Decimal4?)(decimal?)obj;
		}

		public object CastOnSerialization(object obj)
		{
			return (decimal?)(Decimal4?)obj;
		}
	}
}
