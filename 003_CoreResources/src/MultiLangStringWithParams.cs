/*
 * Wraps an IMultiLangString together with format arguments and applies string.Format whenever text
 * is requested. Before formatting, IMultiLangString arguments are wrapped in place so they render
 * in the same culture as the outer text. Nested instances are unwrapped down to the innermost
 * string, which is formatted with this instance's arguments alone. FormatString either rethrows a
 * format error or, in the lenient mode, retries with arguments padded to 100 entries and finally
 * returns the unformatted text.
 */
using System;
using System.Globalization;

namespace Core.Resources
{
    public sealed class MultiLangStringWithParams : IMultiLangString
    {
        private readonly IMultiLangString _multiLangString;
        private readonly BindingSafety _bindingSafety;
        private readonly object[] _parameters;


        public MultiLangStringWithParams(IMultiLangString multiLangString, params object[] parameters)
            : this(multiLangString, BindingSafety.ThrowsException, parameters)
        {
        }

        public MultiLangStringWithParams(IMultiLangString multiLangString, BindingSafety bindingSafety, params object[] parameters)
        {
            if (multiLangString == null)
            {
                throw new ArgumentNullException("multiLangString");
            }

            _multiLangString = multiLangString;
            _bindingSafety = bindingSafety;

            // The array is copied so the caller cannot change the arguments later; the copy is
            // then rewritten by the parameters processor on each lookup.
            _parameters = parameters != null ? (object[])parameters.Clone() : null;
        }

        public enum BindingSafety
        {
            ThrowsException = 0,
            DoNotThrowException = 1,
        }

        public string GetText(CultureInfo cultureInfo = null)
        {
            if (_parameters == null)
            {
                return _multiLangString.GetText(cultureInfo);
            }

            // Both the text lookup and string.Format use the culture from GetSpecificCulture. It
            // is based on the requested culture or, when none is given, the current one.
            CultureInfo stringFormatCulture = NewResManager.Instance.GetSpecificCulture(cultureInfo ?? NewResManager.Instance.CurrentCulture);

            MultiLangStringParametersProcessor.WrapMultiLangStringsOnParametersList(stringFormatCulture, _parameters);

            IMultiLangString multiLangString = _multiLangString;

            // Skips any nested MultiLangStringWithParams layers; arguments held by those layers
            // are not applied, only this instance's.
            do
            {
                MultiLangStringWithParams multiLangStringWithParams = multiLangString as MultiLangStringWithParams;
                if (multiLangStringWithParams == null)
                {
                    return FormatString(stringFormatCulture, multiLangString.GetText(stringFormatCulture));
                }

                multiLangString = multiLangStringWithParams._multiLangString;
            } while (multiLangString != null);

            return FormatString(stringFormatCulture, _multiLangString.GetText(cultureInfo));
        }

        public string GetTranslationIfExistsOrNull(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            if (_parameters == null)
            {
                return _multiLangString.GetTranslationIfExistsOrNull(cultureInfo);
            }

            CultureInfo stringFormatCulture = NewResManager.Instance.GetSpecificCulture(cultureInfo);

            MultiLangStringParametersProcessor.WrapMultiLangStringsOnParametersList(stringFormatCulture, _parameters);

            IMultiLangString multiLangString = _multiLangString;

            MultiLangStringWithParams multiLangStringWithParams;
            do
            {
                multiLangStringWithParams = multiLangString as MultiLangStringWithParams;
                if (multiLangStringWithParams != null)
                {
                    multiLangString = multiLangStringWithParams._multiLangString;
                }
            }
            while (multiLangStringWithParams != null);

            // A translation missing in the innermost string stays null and is not formatted.
            string translation = multiLangString.GetTranslationIfExistsOrNull(stringFormatCulture);
            if (translation != null)
            {
                translation = FormatString(stringFormatCulture, translation);
            }

            return translation;
        }

        /// <summary>
        /// With ThrowsException any exception from string.Format propagates; otherwise it is
        /// written to Console.Error and the fallback below runs.
        /// </summary>
        private string FormatString(CultureInfo stringFormatCulture, string str)
        {
            try
            {
                return string.Format(stringFormatCulture, str, _parameters);
            }
            catch (Exception exception)
            {
                if (_bindingSafety == BindingSafety.ThrowsException)
                {
                    throw;
                }

                Console.Error.WriteLine("Exception binding parameters to string '{0}': {1}. Using fallback", str, exception.Message);
            }

            try
            {
                // Padding fills missing arguments with empty strings. For example, "{0} of {2}"
                // with two arguments first fails with FormatException, then yields the first
                // argument followed by " of ". A placeholder index of 100 or more, or more than
                // 100 arguments, fails again and the raw text is returned.
                object[] fallBackParameters = new object[100];
                int i = 0;
                for (; i < _parameters.Length; i++)
                {
                    fallBackParameters[i] = _parameters[i];
                }
                for (; i < 100; i++)
                {
                    fallBackParameters[i] = string.Empty;
                }

                return string.Format(stringFormatCulture, str, fallBackParameters);
            }
            catch (Exception)
            {
            }
            return str;
        }
    }
}
