using System;
using System.Globalization;
using System.Reflection;

namespace Core.Resources
{
    /// <summary>
    /// This static class is used for easy access to english translations
    /// </summary>
    public static class EnglishResources
    {
        /// <summary>
        /// Gets the en-GB culture. 
        /// </summary>
        public static readonly CultureInfo Culture = new CultureInfo("en-GB");

        /// <summary>
        /// Retrieves the specified key from the Resource Manager for the given values. 
        /// </summary>
        /// <param name="id">The resource key to query.</param>
        /// <param name="values">Values used in conjunction with the String.Format method to construct the requested string value.</param>
        public static string GetString(string id, params object[] values)
        {
            // The calling assembly is taken here, inside this method, so the lookup runs against
            // the assembly that called GetString and not against this library.
            Assembly assembly = Assembly.GetCallingAssembly();
            // The culture is always en-GB, whatever the current culture is; values are formatted
            // with that culture.
            return NewResManager.Instance.GetFormattedStringInternal(id, ResourceCheck.Local, assembly, Culture, values);
        }
    }

}
