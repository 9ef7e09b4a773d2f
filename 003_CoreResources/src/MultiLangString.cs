/*
 * Stores an ordered, non-empty list of culture/text pairs and resolves a text through a chain of
 * fallbacks. TryGetTranslation matches one culture in three ways: an exact match, a specific
 * culture under a requested neutral one, or a neutral parent or sibling of a requested specific
 * one. GetText tries the requested or current culture, then en-GB, then the current culture when
 * another was requested, then the first stored pair. GetTranslationIfExistsOrNull performs just
 * the single lookup and returns null when it fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Resources
{
    /// <summary>
    /// Represents an immutable, translatable string containing translations for specific cultures, the neutral culture or a default (for all cultures)
    /// </summary>
    public sealed class MultiLangString : IMultiLangString, IEnumerable<KeyValuePair<CultureInfo, string>>
    {
        /// <summary>
        /// Never empty after construction; insertion order decides which entry wins when several
        /// match.
        /// </summary>
        private readonly List<KeyValuePair<CultureInfo, string>> _cultureInfoTextCollection;

        /// <summary>
        /// Copies the sequence, so later changes to the caller's collection do not reach this
        /// instance; duplicate cultures are kept and the first one wins in lookups.
        /// </summary>
        public MultiLangString(IEnumerable<KeyValuePair<CultureInfo, string>> cultureInfoTextCollection)
        {
            if (cultureInfoTextCollection == null)
            {
                throw new ArgumentNullException("cultureInfoTextCollection");
            }

            _cultureInfoTextCollection = new List<KeyValuePair<CultureInfo, string>>(cultureInfoTextCollection);

            if (_cultureInfoTextCollection.Count == 0)
            {
                throw new ArgumentException("cultureInfoTextCollection must contain at least one element!",
                                  "cultureInfoTextCollection");
            }
        }

        public static MultiLangStringBuilder Builder()
        {
            return new MultiLangStringBuilder();
        }

        /// <summary>
        /// With cloneList false the caller's list becomes the backing store, so the caller must not
        /// change it afterwards. The builder enforces this by refusing Add after Create.
        /// </summary>
        internal MultiLangString(List<KeyValuePair<CultureInfo, string>> cultureInfoTextCollection, bool cloneList)
        {
            if (cultureInfoTextCollection == null)
            {
                throw new ArgumentNullException("cultureInfoTextCollection");
            }

            _cultureInfoTextCollection = cloneList ? new List<KeyValuePair<CultureInfo, string>>(cultureInfoTextCollection) : cultureInfoTextCollection;

            if (_cultureInfoTextCollection.Count == 0)
            {
                throw new ArgumentException("cultureInfoTextCollection must contain at least one element!",
                                  "cultureInfoTextCollection");
            }
        }

        public string GetText(CultureInfo cultureInfo = null)
        {
            string outValue;

            CultureInfo currentCulture = NewResManager.Instance.CurrentCulture;
            if (TryGetTranslation(cultureInfo ?? currentCulture, out outValue))
            {
                return outValue;
            }

            if (TryGetTranslation(EnglishResources.Culture, out outValue))
            {
                return outValue;
            }

            // Reached only when an explicit culture was given, since otherwise the current culture
            // was already tried first.
            if (cultureInfo != null && TryGetTranslation(currentCulture, out outValue))
            {
                return outValue;
            }

            // Last resort: the first stored pair, whatever its culture.
            foreach (var pair in _cultureInfoTextCollection)
            {
                return pair.Value;
            }

            return string.Empty;
        }

        private bool TryGetTranslation(CultureInfo cultureInfo, out string value)
        {
            foreach (var pair in _cultureInfoTextCollection)
            {
                if (Equals(pair.Key, cultureInfo))
                {
                    value = pair.Value;
                    return true;
                }
            }

            // Example: a request for "en" with entries [de-DE, en-US] returns the en-US text,
            // because en-US's parent is en.
            if (cultureInfo.IsNeutralCulture)
            {
                foreach (var pair in _cultureInfoTextCollection)
                {
                    if (!pair.Key.IsNeutralCulture && Equals(pair.Key.Parent, cultureInfo))
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }
            else
            {
                // For a specific culture such as "de-AT", the neutral parent "de" is used. The
                // first entry in list order that is either "de" itself or a sibling like "de-DE"
                // wins, so a sibling listed earlier beats the neutral entry.
                CultureInfo neutral = cultureInfo.Parent;
                foreach (var pair in _cultureInfoTextCollection)
                {
                    if (pair.Key.IsNeutralCulture)
                    {
                        if (Equals(pair.Key, neutral))
                        {
                            value = pair.Value;
                            return true;
                        }
                    }
                    else if (Equals(pair.Key.Parent, neutral))
                    {
                        value = pair.Value;
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<CultureInfo, string>> GetEnumerator()
        {
            return _cultureInfoTextCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Unlike GetText, applies no en-GB, current-culture or first-entry fallback, so a missing
        /// translation yields null.
        /// </summary>
        public string GetTranslationIfExistsOrNull(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            string outValue;

            if (TryGetTranslation(cultureInfo, out outValue))
            {
                return outValue;
            }

            return null;
        }
    }
}
