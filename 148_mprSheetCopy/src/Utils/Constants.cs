namespace mprSheetCopy.Utils
{
    /// <summary>
    /// Константы
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Символы, которые нельзя использовать в имени вида, схемы цветов и т.п.
        /// </summary>
        public static string[] ProhibitedSymbols = { @"\", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "`", "~" };
    }
}
