/*
 * Collects culture/text pairs through chained Add calls and turns them into a MultiLangString with
 * Create; any Add after that throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Resources
{
    public sealed class MultiLangStringBuilder : IEnumerable<KeyValuePair<CultureInfo, string>>
    {
        private readonly List<KeyValuePair<CultureInfo, string>> _cultureInfoTextCollection =
            new List<KeyValuePair<CultureInfo, string>>();

        /// <summary>
        /// Set by Create because the built MultiLangString shares this list instead of copying it,
        /// so a later Add would change an already created string.
        /// </summary>
        private bool _createdAndImmutable;

        public MultiLangStringBuilder Add(CultureInfo cultureInfo, string value)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (_createdAndImmutable)
            {
                throw new InvalidOperationException("Cannot call Add after Create!");
            }

            _cultureInfoTextCollection.Add(new KeyValuePair<CultureInfo, string>(cultureInfo, value));
            return this;
        }

        /// <summary>
        /// The name must be one the CultureInfo constructor accepts, such as "en-GB"; otherwise
        /// that constructor throws.
        /// </summary>
        public MultiLangStringBuilder Add(string name, string value)
        {
            return Add(new CultureInfo(name), value);
        }

        /// <summary>
        /// Calling Create again returns another instance over the same list; an empty builder makes
        /// the MultiLangString constructor throw ArgumentException.
        /// </summary>
        public MultiLangString Create()
        {
            _createdAndImmutable = true;
            return new MultiLangString(_cultureInfoTextCollection, false);
        }

        public IEnumerator<KeyValuePair<CultureInfo, string>> GetEnumerator()
        {
            return _cultureInfoTextCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
