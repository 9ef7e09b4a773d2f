/*
 * Holds one shared IMultiLangString built from an empty, untranslated string.
 */
namespace Core.Resources
{
    public static class MultiLangStringEmpty
    {
        public static IMultiLangString Value = new NonTranslatableString("");
    }
}
