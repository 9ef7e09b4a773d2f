/*
 * Converts REST message bodies between bytes and objects in both directions. Byte arrays and
 * multipart bodies pass through as they are. Other bodies go to XML through XmlSerializer or the
 * XDocument/XElement types, or to JSON through Json.NET. The format is chosen from the declared
 * WebMessageFormat together with a content-type hint. Decimal2/3/4 and their nullable forms are
 * swapped for a decimal carrier type through _customTypeHandlers before serializing, and cast back
 * after deserializing. Deserialization can optionally log the decoded body text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Core.Networking.Rest.Internal.Helpers;
using Core.Tools;
using Core.Tools.Json;
using Core.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Networking.Rest.Internal.Implementation
{
	internal class DefaultBodySerializer : IBodySerializer
	{
		/// <summary>
		/// _ignoreXmlNamespaces is not assigned here, so it keeps its default of false.
		/// </summary>
		public DefaultBodySerializer()
		{
			_logBody = false;
			_encryptLoggedBody = false;
		}

		public DefaultBodySerializer(bool logBody, bool encryptLoggedBody, bool ignoreXmlNamespaces)
		{
			_logBody = logBody;
			_encryptLoggedBody = encryptLoggedBody;
			_ignoreXmlNamespaces = ignoreXmlNamespaces;
		}

		public object Deserialize(WriteOnlyOptimizedForFixedSizeMemoryStream bodyStream, string bodyFormatHint, BodySerializerParameters parameters)
		{
			// Byte array targets return before the empty-body check and before logging, so an
			// empty body still yields an array rather than null.
			if (parameters.ParameterType == typeof(byte[]))
			{
				return bodyStream.ToNewArrayValidAfterStreamIsClosed();
			}

			// Any other target with an empty body gives null without parsing, and the null body is
			// still logged when logging is on.
			if (bodyStream.Length == 0)
			{
				if (_logBody)
				{
					LogBody(bodyFormatHint, parameters, null);
				}
				return null;
			}

			return ProcessBodyAsString(bodyFormatHint, parameters, bodyStream);
		}

		/// <summary>
		/// Decodes the first length bytes and skips a leading UTF-8 byte order mark. For example,
		/// with length 5 and bytes EF BB BF at the start, only the 2 bytes from index 3 are
		/// decoded.
		/// </summary>
		private string DecodeBodyFromUtf8Array([NotNull] byte[] array, int length)
		{
			if (length >= 3)
			{
				if (array[0] == 0xEF && array[1] == 0xBB && array[2] == 0xBF)
				{
					return Encoding.UTF8.GetString(array, 3, length - 3);
				}
			}

			return Encoding.UTF8.GetString(array, 0, length);
		}

		/// <summary>
		/// Logs the body if asked, then picks XML or JSON through BodyContainsXml. Custom decimal
		/// types are deserialized as their carrier and cast back at the end.
		/// </summary>
		private object ProcessBodyAsString(
			[CanBeNull] string bodyFormatHint,
			[NotNull] BodySerializerParameters parameters,
			[NotNull] WriteOnlyOptimizedForFixedSizeMemoryStream writeOnlyBodyStream)
		{
			if (_logBody)
			{
				byte[] bufferCopy = writeOnlyBodyStream.GetBufferValidOnlyIfStreamIsAlive();
				string newString = DecodeBodyFromUtf8Array(bufferCopy, (int)writeOnlyBodyStream.Length);

				LogBody(bodyFormatHint, parameters, newString);
			}

			Type parameterType = parameters.ParameterType;
			IBodySerializerCustomTypeHandler customTypeHandler;
			// The lookup uses the exact declared type. A Decimal2 target is read as decimal, and a
			// Decimal2? target as decimal?; customTypeHandler stays null when there is no match.
			if (_customTypeHandlers.TryGetValue(parameters.ParameterType, out customTypeHandler))
			{
				parameterType = customTypeHandler.CarrierType;
			}

			// The stream is bounded by Length and not by the buffer size, so unused buffer
			// capacity is never parsed. It is opened not writable, and it is consumed and disposed
			// by whichever single branch below runs.
			MemoryStream readOnlyBodyStream = new MemoryStream(
				writeOnlyBodyStream.GetBufferValidOnlyIfStreamIsAlive(),
				0,
				(int)writeOnlyBodyStream.Length,
				false);

			object deserializedObj;

			if (BodyContainsXml(bodyFormatHint, parameters))
			{
				// The XDocument and XElement checks use the declared type, not the carrier type.
				// Both load the whole document, and XElement returns only its root.
				if (parameters.ParameterType == typeof(System.Xml.Linq.XDocument))
				{
					using (StreamReader reader = new StreamReader(readOnlyBodyStream))
					{
						deserializedObj = System.Xml.Linq.XDocument.Load(reader);
					}
				}
				else if (parameters.ParameterType == typeof(System.Xml.Linq.XElement))
				{
					using (StreamReader reader = new StreamReader(readOnlyBodyStream))
					{
						deserializedObj = System.Xml.Linq.XDocument.Load(reader).Root;
					}
				}
				else
				{
                    using (StreamReader reader = new StreamReader(readOnlyBodyStream))
                    {
                        System.Xml.Serialization.XmlSerializer xmlser = new System.Xml.Serialization.XmlSerializer(parameterType);

                        // With _ignoreXmlNamespaces set, the reader is wrapped so that namespaced
                        // XML can bind to a serializer built for parameterType.
                        deserializedObj = !_ignoreXmlNamespaces ? xmlser.Deserialize(reader) : xmlser.Deserialize(new NamespaceIgnorantXmlTextReader(reader));
                    }
				}
			}
			else
			{
				// Unlike Serialize, deserialization registers the decimal converters every time,
				// whatever the JsonDecimalFormat is.
				List<JsonConverter> jsonConverters = new List<JsonConverter>
				{
					new Decimal2JsonConverter(),
					new Decimal3JsonConverter(),
					new Decimal4JsonConverter(),
					new OptionalDecimal2JsonConverter(),
					new OptionalDecimal3JsonConverter(),
					new OptionalDecimal4JsonConverter()
				};

				// With the Microsoft date format the converters travel inside full settings.
				// Otherwise the array overload builds settings that hold only the converters.
				if (parameters.JsonDateTimeFormat == JsonDateTimeFormat.Microsoft)
				{
					JsonSerializerSettings jSettings = new JsonSerializerSettings
											{
												DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
												Converters = jsonConverters
											};

					using (StreamReader reader = new StreamReader(readOnlyBodyStream))
					{
						deserializedObj = JsonStreamHelper.DeserializeObject(reader, parameterType, jSettings);
					}
				}
				else
				{
					using (StreamReader reader = new StreamReader(readOnlyBodyStream))
					{
						deserializedObj = JsonStreamHelper.DeserializeObject(reader, parameterType, jsonConverters.ToArray());
					}
				}
			}

			// This restores the declared type from the carrier value, for example a decimal read
			// from the body becomes a Decimal2.
			if (customTypeHandler != null)
			{
				deserializedObj = customTypeHandler.CastOnDeserialization(deserializedObj);
			}

			return deserializedObj;
		}

		/// <summary>
		/// Writes two info entries, one with the format metadata and one with the body text, which
		/// may be null. _encryptLoggedBody is passed on to the logger with each entry.
		/// </summary>
		private void LogBody(
			[CanBeNull] string bodyFormatHint,
			[NotNull] BodySerializerParameters parameters,
			[CanBeNull] string body)
		{
			LoggerHelper.LogInfo(
				_encryptLoggedBody,
				"[DefaultBodySerializer:Deserialize] Body format hint: {0}, entity type: {1}, webMsgFormat: {2}",
				bodyFormatHint,
				parameters.ParameterType,
				parameters.MessageFormat);
			LoggerHelper.LogInfo(
				_encryptLoggedBody,
				"[DefaultBodySerializer:Deserialize] Body content: {0}.",
				body);
		}

		/// <summary>
		/// Matching is a case-insensitive substring search in the hint. ForceXml always means XML.
		/// AutoPreferXml means XML unless the hint names JSON. AutoPreferJson means XML only if the
		/// hint names XML. Every other format means JSON. For example, AutoPreferJson with
		/// "text/xml; charset=utf-8" selects XML, and a null hint treated as empty selects JSON.
		/// </summary>
		private static bool BodyContainsXml(
			[CanBeNull] string bodyFormatHint,
			[NotNull] BodySerializerParameters parameters)
		{
			if (bodyFormatHint == null)
			{
				bodyFormatHint = string.Empty;
			}

			bool json = bodyFormatHint.IndexOf("application/json", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						bodyFormatHint.IndexOf("text/json", StringComparison.InvariantCultureIgnoreCase) >= 0;
			bool xml = bodyFormatHint.IndexOf("application/xml", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						bodyFormatHint.IndexOf("text/xml", StringComparison.InvariantCultureIgnoreCase) >= 0;

			if (parameters.MessageFormat == WebMessageFormat.ForceXml ||
				parameters.MessageFormat == WebMessageFormat.AutoPreferXml && !json ||
				parameters.MessageFormat == WebMessageFormat.AutoPreferJson && xml) return true;

			return false;
		}

		public SerializationResult Serialize(object obj, string bodyHintFormat, BodySerializerParameters parameters)
		{
			// obj must not be null, since GetType is called on it. The type checks below compare
			// exact runtime types, so subclasses do not match them.
			Type t = obj.GetType();

			if (t == typeof(MultipartBody))
			{
				var mpBody = (MultipartBody)obj;
				return new SerializationResult(MultipartBodySerializer.Serialize(mpBody), SerializationResult.SerializedFormat.Multipart, mpBody.Boundary);
			}

			if (t == typeof(byte[]))
			{
				return new SerializationResult((byte[])obj, SerializationResult.SerializedFormat.Binary);
			}

			if (t == typeof(RestServiceException))
			{
				// The exception is replaced by its error details, and t is updated so that handler
				// lookup and XmlSerializer work on the details type.
				obj = ((RestServiceException)obj).ServiceErrorDetails;
				t = obj.GetType();
			}

			IBodySerializerCustomTypeHandler customTypeHandler;
			if (_customTypeHandlers.TryGetValue(t, out customTypeHandler))
			{
				t = customTypeHandler.CarrierType;
				obj = customTypeHandler.CastOnSerialization(obj);
			}

			if (bodyHintFormat == null)
			{
				bodyHintFormat = string.Empty;
			}

			bool json = bodyHintFormat.IndexOf("application/json", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						bodyHintFormat.IndexOf("text/json", StringComparison.InvariantCultureIgnoreCase) >= 0;
			bool xml = bodyHintFormat.IndexOf("application/xml", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
						bodyHintFormat.IndexOf("text/xml", StringComparison.InvariantCultureIgnoreCase) >= 0;
			WebMessageFormat webMsgFormat = parameters.MessageFormat;

			// The format is overridden from the declared parameter type, not the runtime type.
			// JObject is always written as JSON, and the XML DOM types always as XML.
			if (parameters.ParameterType == typeof(JObject))
			{
				webMsgFormat = WebMessageFormat.ForceJson;
			}
			else if (parameters.ParameterType == typeof(System.Xml.Linq.XDocument) || parameters.ParameterType == typeof(System.Xml.Linq.XElement))
			{
				webMsgFormat = WebMessageFormat.ForceXml;
			}

			// This is the same rule as BodyContainsXml, but applied to the possibly overridden
			// format.
			if (webMsgFormat == WebMessageFormat.ForceXml ||
				webMsgFormat == WebMessageFormat.AutoPreferXml && !json ||
				webMsgFormat == WebMessageFormat.AutoPreferJson && xml)
			{
				System.Xml.Linq.XDocument xmlDoc;
				if (parameters.ParameterType == typeof(System.Xml.Linq.XDocument))
				{
					xmlDoc = (System.Xml.Linq.XDocument)obj;
				}
				else if (parameters.ParameterType == typeof(System.Xml.Linq.XElement))
				{
					xmlDoc = new System.Xml.Linq.XDocument((System.Xml.Linq.XElement)obj);
				}
				else 
				{
					// The serializer output is parsed into an XDocument so that every branch ends
					// by emitting only the root element. No XML declaration is written, and the
					// text is encoded as UTF-8 with no byte order mark.
					System.Xml.Serialization.XmlSerializer xmlser = new System.Xml.Serialization.XmlSerializer(t);
					StringWriter sw = new StringWriter();
					xmlser.Serialize(sw, obj);
					xmlDoc = System.Xml.Linq.XDocument.Parse(sw.ToString());
				}

				return new SerializationResult(Encoding.UTF8.GetBytes(xmlDoc.Root.ToString()), SerializationResult.SerializedFormat.Xml);
			}
			else
			{
				List<JsonConverter> jsonConverters = new List<JsonConverter>();
				// The decimal converters are added only for AsNumericValue. Otherwise the Decimal
				// types are left to Json.NET's default handling.
				if (parameters.JsonDecimalFormat == JsonDecimalFormat.AsNumericValue)
				{
					jsonConverters.Add(new Decimal2JsonConverter());
					jsonConverters.Add(new Decimal3JsonConverter());
					jsonConverters.Add(new Decimal4JsonConverter());
					jsonConverters.Add(new OptionalDecimal2JsonConverter());
					jsonConverters.Add(new OptionalDecimal3JsonConverter());
					jsonConverters.Add(new OptionalDecimal4JsonConverter());
				}

				JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
				if (parameters.JsonDateTimeFormat == JsonDateTimeFormat.Microsoft)
				{
					jsonSettings.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
				}
				if(parameters.JsonNullValueHandling == JsonNullValueHandling.DoNotSerialize)
				{
					// With DoNotSerialize, properties whose value is null are left out of the JSON
					// entirely.
					jsonSettings.NullValueHandling = NullValueHandling.Ignore;
				}
				jsonSettings.Converters = jsonConverters;

				string serializedStrig = JsonConvert.SerializeObject(obj, jsonSettings);

				return new SerializationResult(Encoding.UTF8.GetBytes(serializedStrig), SerializationResult.SerializedFormat.Json);
			}
		}

		private static class JsonStreamHelper
		{
			public static object DeserializeObject(TextReader reader, Type type, params JsonConverter[] converters)
			{
				// Gives null settings when there are no converters, so JsonSerializer.Create uses
				// its defaults.
				JsonSerializerSettings settings = converters == null || converters.Length == 0
					? null
					: new JsonSerializerSettings { Converters = converters };
				return DeserializeObject(reader, type, settings);
			}

			public static object DeserializeObject(TextReader reader, Type type, JsonSerializerSettings settings)
			{
				var serializer = JsonSerializer.Create(settings);
				// Any non-whitespace content after the top-level JSON value makes deserialization
				// throw instead of being ignored.
				serializer.CheckAdditionalContent = true;
				return serializer.Deserialize(new JsonTextReader(reader), type);
			}
		}

		/// <summary>
		/// Keyed by exact type, so each nullable form needs its own entry. The same handlers serve
		/// both Serialize and Deserialize.
		/// </summary>
		private readonly Dictionary<Type, IBodySerializerCustomTypeHandler> _customTypeHandlers =
			new Dictionary<Type, IBodySerializerCustomTypeHandler>
				{
					{ typeof(Decimal2), new Decimal2BodySerializerCustomTypeHandler() },
					{ typeof(Decimal3), new Decimal3BodySerializerCustomTypeHandler() },
					{ typeof(Decimal4), new Decimal4BodySerializerCustomTypeHandler() },
					{ typeof(Decimal2?), new NullableDecimal2BodySerializerCustomTypeHandler() },
					{ typeof(Decimal3?), new NullableDecimal3BodySerializerCustomTypeHandler() },
					{ typeof(Decimal4?), new NullableDecimal4BodySerializerCustomTypeHandler() }
				};
		private readonly bool _logBody;
		private readonly bool _encryptLoggedBody;
		private readonly bool _ignoreXmlNamespaces;
	}
}
