/*
 * Lets the body serializer handle Decimal3 as plain decimal: bodies are read as decimal and cast
 * to Decimal3, and written back as decimal.
 */
using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class Decimal3BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal); } }

		public object CastOnDeserialization(object obj)
		{
			return (Decimal3)(decimal)obj;
		}

		public object CastOnSerialization(object obj)
		{
			return (decimal)(Decimal3)obj;
		}
	}
}
