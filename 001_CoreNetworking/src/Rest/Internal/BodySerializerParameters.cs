/*
 * Holds the settings a body serializer needs for one body: the type to produce or write, the web
 * message format, and the JSON date, decimal and null handling. Nothing can change them once
 * built. ServiceExecutor builds one for each request body it reads, taking the format from the
 * method attribute's RequestFormat.
 */
using System;

namespace Core.Networking.Rest.Internal
{
    /// <summary>
    /// What a body is read as or written from: its type, message format and JSON settings.
    /// </summary>
    internal class BodySerializerParameters
    {
        public BodySerializerParameters(Type parameterType, WebMessageFormat messageFormat, JsonDateTimeFormat jsonDateTimeFormat,
                                        JsonDecimalFormat jsonDecimalFormat, JsonNullValueHandling jsonNullValueHandling)
        {
            ParameterType = parameterType;
            MessageFormat = messageFormat;
            JsonDateTimeFormat = jsonDateTimeFormat;
            JsonDecimalFormat = jsonDecimalFormat;
            JsonNullValueHandling = jsonNullValueHandling;
        }

        public Type ParameterType { get; private set; }
        public WebMessageFormat MessageFormat { get; private set; }
        public JsonDateTimeFormat JsonDateTimeFormat { get; private set; }
        public JsonDecimalFormat JsonDecimalFormat { get; private set; }
        public JsonNullValueHandling JsonNullValueHandling { get; private set; }
    }
}
