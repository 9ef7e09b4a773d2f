/*
 * Lets the body serializer handle Decimal2 as plain decimal: bodies are read as decimal and cast
 * to Decimal2, and written back as decimal.
 */
using System;
using Core.Types;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class Decimal2BodySerializerCustomTypeHandler : IBodySerializerCustomTypeHandler
	{
		public Type CarrierType { get { return typeof(decimal); } }

		public object CastOnDeserialization(object obj)
		{
			return (Decimal2)(decimal)obj;
		}

		public object CastOnSerialization(object obj)
		{
			return (decimal)(Decimal2)obj;
		}
	}
}
