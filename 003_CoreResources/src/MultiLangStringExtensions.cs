/*
 * Extension helpers on IMultiLangString for reading text in en-GB or the resource manager's
 * default culture. They also wrap a string with format arguments and list which of the given
 * cultures have translations.
 */
using System;

using System.Collections.Generic;
using System.Globalization;

namespace Core.Resources
{
    public static class MultiLangStringExtensions
    {
        public static string GetEnglishText(this IMultiLangString multiLangString)
        {
            if (multiLangString == null)
            {
                throw new ArgumentNullException("multiLangString");
            }

            return multiLangString.GetText(EnglishResources.Culture);
        }

        public static string GetDefaultCultureText(this IMultiLangString multiLangString)
        {
            if (multiLangString == null)
            {
                throw new ArgumentNullException("multiLangString");
            }

            return multiLangString.GetText(NewResManager.Instance.DefaultCulture);
        }

        /// <summary>
        /// Format errors from the bound string propagate to the caller; BindSafelyParameters
        /// instead logs them and falls back to padded arguments or the raw text.
        /// </summary>
        public static IMultiLangString BindParameters(this IMultiLangString multiLangString, params object[] parameters)
        {
            return new MultiLangStringWithParams(multiLangString, MultiLangStringWithParams.BindingSafety.ThrowsException, parameters);
        }

        public static IMultiLangString BindSafelyParameters(this IMultiLangString multiLangString, params object[] parameters)
        {
            return new MultiLangStringWithParams(multiLangString, MultiLangStringWithParams.BindingSafety.DoNotThrowException, parameters);
        }

        /// <summary>
        /// Yields lazily, so no lookup happens until enumeration. Null cultures and cultures
        /// without a translation are skipped, and a culture listed twice yields two pairs.
        /// </summary>
        public static IEnumerable<KeyValuePair<CultureInfo, string>> GetSpecifiedTranslationsIfExist(this IMultiLangString multiLangString, IEnumerable<CultureInfo> cultures)
        {
            foreach (CultureInfo culture in cultures)
            {
                if (culture != null)
                {
                    // The single lookup is used instead of GetText, so no culture is filled from
                    // the en-GB or first-entry fallbacks.
                    string value = multiLangString.GetTranslationIfExistsOrNull(culture);
                    if (value != null)
                    {
                        yield return new KeyValuePair<CultureInfo, string>(culture, value);
                    }
                }
            }
        }
    }
}
