/*
 * Converts between IMultiLangString values and a JSON array of language objects such as
 * [{"lang":"de-DE","text":"Hallo"}]. TryParse reads that shape token by token into a
 * MultiLangString. It can pass each text through a caller-supplied converter. ParseOrDefault falls
 * back to a NonTranslatableString holding the raw input when parsing fails. ToJsonOrDefaultString
 * writes only the requested cultures that yield a translation. When none do, it returns plain text
 * instead of JSON, which ParseOrDefault accepts back as untranslated text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core.Resources
{
    public static class JsonMultiLangStringFactory
    {
        /// <summary>
        /// Transforms one text for its culture; a null result is stored as an empty string.
        /// </summary>
        public delegate string ConvertSingleLanguageString(CultureInfo cultureInfo, string text);

        public static IMultiLangString ParseOrDefault(string jsonEncodedString, ConvertSingleLanguageString convertSingleLanguageString = null)
        {
            IMultiLangString multiLangString;
            if (TryParse(jsonEncodedString, out multiLangString, convertSingleLanguageString))
            {
                return multiLangString;
            }
            // The input is not a valid language array, so it is kept as one untranslated text; the
            // converter gets the current culture because the input names no language.
            if (convertSingleLanguageString != null)
            {
                return new NonTranslatableString(convertSingleLanguageString(NewResManager.Instance.CurrentCulture, jsonEncodedString) ?? string.Empty);
            }
            return new NonTranslatableString(jsonEncodedString);
        }

        /// <summary>
        /// Returns false without throwing for null input, malformed JSON, an unknown culture name,
        /// a value that cannot be cast to string, or an array that yields no usable entries.
        /// </summary>
        public static bool TryParse(string jsonEncodedString, out IMultiLangString multiLangString, ConvertSingleLanguageString convertSingleLanguageString = null)
        {
            multiLangString = null;
            if (jsonEncodedString == null)
            {
                return false;
            }
            try
            {
                JsonReader reader = new JsonTextReader(new StringReader(jsonEncodedString));

                // Read the start of the array
                if (reader.Read() == false)
                {
                    return false;
                }

                if (reader.TokenType != JsonToken.StartArray)
                {
                    return false;
                }

                // Entries are collected in array order; the list is handed to MultiLangString
                // without copying because it is not touched afterwards.
                List<KeyValuePair<CultureInfo, string>> entities = new List<KeyValuePair<CultureInfo, string>>();

                do
                {
                    if (reader.Read() == false)
                    {
                        return false;
                    }

                    if (reader.TokenType == JsonToken.EndArray)
                    {
                        break;
                    }

                    if (reader.TokenType != JsonToken.StartObject)
                    {
                        return false;
                    }

                    if (reader.Read() == false)
                    {
                        return false;
                    }

                    string lang = null;
                    string text = null;
                    // Property names are compared case-insensitively, unknown properties are
                    // ignored and a repeated property overwrites the earlier value. After the last
                    // property the reader sits on the object's EndObject, which keeps the outer
                    // loop running.
                    while (reader.TokenType == JsonToken.PropertyName)
                    {
                        JProperty prop = JProperty.Load(reader);

                        switch (prop.Name.ToLowerInvariant())
                        {
                            case "lang":
                                lang = (string)prop.Value;
                                break;
                            case "text":
                                text = (string)prop.Value;
                                break;
                        }
                    }

                    // An object missing either value, or with an empty one, is skipped rather than
                    // failing the parse, so [{"lang":"en-GB"}] collects nothing and TryParse
                    // returns false.
                    if (string.IsNullOrEmpty(lang) == false && string.IsNullOrEmpty(text) == false)
                    {
                        CultureInfo culture = new CultureInfo(lang);
                        if (convertSingleLanguageString != null)
                        {
                            string convertedText = convertSingleLanguageString(culture, text);
                            entities.Add(new KeyValuePair<CultureInfo, string>(culture, convertedText ?? string.Empty));
                        }
                        else
                        {
                            entities.Add(new KeyValuePair<CultureInfo, string>(culture, text));
                        }
                    }
                } while (reader.TokenType == JsonToken.EndObject);

                // If the property loop stopped on anything other than EndObject, the outer loop
                // ends and the input is rejected here.
                if (reader.TokenType != JsonToken.EndArray)
                {
                    return false;
                }

                // An empty array such as [] fails here, so ParseOrDefault treats it as plain text.
                if (entities.Count > 0)
                {
                    multiLangString = new MultiLangString(entities, false);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Puts culture first and otherCultures after it, so the first culture is also written
        /// first, then delegates to the array overload.
        /// </summary>
        public static string ToJsonOrDefaultString(IMultiLangString multiLangString, CultureInfo culture, params CultureInfo[] otherCultures)
        {
            if (multiLangString == null)
            {
                throw new ArgumentNullException("multiLangString");
            }
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            if (otherCultures == null)
            {
                throw new ArgumentNullException("otherCultures");
            }

            CultureInfo[] cultures = new CultureInfo[otherCultures.Length + 1];
            cultures[0] = culture;
            Array.Copy(otherCultures, 0, cultures, 1, otherCultures.Length);
            return ToJsonOrDefaultString(multiLangString, cultures);
        }

        public static string ToJsonOrDefaultString(IMultiLangString multiLangString, CultureInfo[] cultures)
        {
            if (multiLangString == null)
            {
                throw new ArgumentNullException("multiLangString");
            }

            if (cultures == null)
            {
                throw new ArgumentNullException("cultures");
            }

            // Only cultures for which GetTranslationIfExistsOrNull returns text are written, and
            // null cultures are skipped. With a MultiLangString that lookup also accepts related
            // cultures, so asking for en-GB when only en-US exists writes an en-GB entry holding
            // the en-US text.
            var cultureToTranslation = new List<KeyValuePair<CultureInfo, string>>(multiLangString.GetSpecifiedTranslationsIfExist(cultures));
            if (cultureToTranslation.Count > 0)
            {
                using (StringWriter sw = new StringWriter())
                {
                    using (JsonWriter jw = new JsonTextWriter(sw))
                    {
                        jw.WriteStartArray();
                        foreach (var pair in cultureToTranslation)
                        {
                            jw.WriteStartObject();
                            jw.WritePropertyName("lang");
                            // CultureInfo.Name, such as "de-DE", is what TryParse later hands back
                            // to the CultureInfo constructor.
                            jw.WriteValue(pair.Key.Name);
                            jw.WritePropertyName("text");
                            jw.WriteValue(pair.Value);
                            jw.WriteEndObject();
                        }

                        jw.WriteEndArray();
                        return sw.ToString();
                    }
                }
            }
            // No requested culture matched, so the plain text for the current culture is returned
            // rather than JSON.
            return multiLangString.GetText(null);
        }
    }
}
