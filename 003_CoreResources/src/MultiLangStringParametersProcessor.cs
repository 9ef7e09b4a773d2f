/*
 * Prepares a format argument array so that every IMultiLangString argument prints in a chosen
 * culture when string.Format calls ToString on it.
 */
namespace Core.Resources
{
    using System.Globalization;

    internal static class MultiLangStringParametersProcessor
    {
        /// <summary>
        /// Defers translation to formatting time: ToString returns the wrapped text in the stored
        /// culture.
        /// </summary>
        private class MultiLangStringFormatAdapter
        {
            private readonly IMultiLangString _multiLangString;
            private CultureInfo _cultureInfo;

            public MultiLangStringFormatAdapter(IMultiLangString multiLangString, CultureInfo cultureInfo = null)
            {
                _cultureInfo = cultureInfo;
                _multiLangString = multiLangString;
            }

            public override string ToString()
            {
                return _multiLangString.GetText(_cultureInfo);
            }

            public void UpdateCultureInfo(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }
        }

        /// <summary>
        /// Replaces entries of the passed array in place. On a later call with the same array, such
        /// an entry is already an adapter, so only its culture is changed. Nulls and other argument
        /// types are left alone.
        /// </summary>
        public static void WrapMultiLangStringsOnParametersList(CultureInfo cultureInfo, params object[] parameters)
        {
            if (parameters == null)
            {
                return;
            }

            for (int i = 0; i < parameters.Length; i++)
            {
                object parameter = parameters[i];
                if (parameter != null)
                {
                    IMultiLangString multiLangString = parameter as IMultiLangString;
                    if (multiLangString != null)
                    {
                        parameters[i] = new MultiLangStringFormatAdapter(multiLangString, cultureInfo);
                    }

                    MultiLangStringFormatAdapter adapter = parameter as MultiLangStringFormatAdapter;
                    if (adapter != null)
                    {
                        adapter.UpdateCultureInfo(cultureInfo);
                    }
                }
            }
        }
    }
}
