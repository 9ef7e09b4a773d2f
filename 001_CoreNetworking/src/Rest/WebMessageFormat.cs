namespace Core.Networking.Rest
{
  /// <summary>
  /// used with <see cref="Core.Networking.Rest.Attributes.ServiceMethodAttribute"/> to control what type of content is send or received:
  /// text/xml or application/json
  /// </summary>
  public enum WebMessageFormat
  {
    /// <summary>
    /// Default auto format, response is in JSON, unless request content is an XML, then response will
    /// be send in XML. Requests are auto detected.
    /// </summary>
    AutoPreferJson = 0,

    /// <summary>
    /// Auto format, response is in XML, unless request content is an JSON, then response will
    /// be send in JSON. Requests are auto detected.
    /// </summary>
    AutoPreferXml,

    /// <summary>
    /// force JSON for both request and response
    /// </summary>
    ForceJson,

    /// <summary>
    /// force XML for both request and response
    /// </summary>
    ForceXml,
  }
}
