namespace mprSheetCopy.Utils
{
    /// <summary>
    /// Constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Prohibited symbols
        /// </summary>
        public static string[] ProhibitedSymbols = { "\\", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "`", "~" };
    }
}
