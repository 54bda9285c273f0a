/*
 * Adapts ModPlusAPI's Language to the expression library's ILanguageProvider; keys go to
 * Language.GetItem, and the common yes and no items are read once at construction.
 */
namespace belviRex.Formula
{
    using ModPlusAPI;

    internal class LanguageProvider : global::Expression.Core.Expression.ILanguageProvider
    {
        public string GetItem(string key)
        {
            return Language.GetItem(key);
        }

        public string Yes { get; } = Language.GetCommonItem("yes");

        public string No { get; } = Language.GetCommonItem("no");
    }
}
