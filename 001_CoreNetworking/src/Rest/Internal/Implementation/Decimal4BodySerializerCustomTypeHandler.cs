/*
 * Lets the body serializer handle Decimal4 as plain decimal: bodies are read as decimal and cast
 * to Decimal4, and written back as decimal.
 */
using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class Decimal4BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal); } }

		public object CastOnDeserialization(object obj)
		{
			return (Decimal4)(decimal)obj;
		}

		public object CastOnSerialization(object obj)
		{
			return (decimal)(Decimal4)obj;
		}
	}
}
