namespace Core.Networking.Rest.Internal
{
  using System;

  /// <summary>
  /// used to handle casting, when casting on serialization or deserialization is required (eg. <see cref="System.DateTime"/>)
  /// </summary>
  internal interface IBodySerializerCustomTypeHandler
  {
    /// <summary>
    /// gets target type that will be casted for serializarion or deserialiation
    /// </summary>
    Type CarrierType { get; }

    /// <summary>
    /// casts instance of some type
    /// </summary>
    /// <param name="obj">original instance</param>
    /// <returns>acasted instance</returns>
    object CastOnDeserialization(object obj);

    /// <summary>
    /// casts instance of <see cref="CarrierType"/>
    /// </summary>
    /// <param name="obj">original instance</param>
    /// <returns>acasted instance</returns>
    object CastOnSerialization(object obj);
  }
}
