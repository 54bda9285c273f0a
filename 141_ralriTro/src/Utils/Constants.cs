namespace ralriTro.Utils
{
    /// <summary>
    /// Constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Symbols prohibited in form names
        /// </summary>
        public static string[] ProhibitedSymbols = { @"\", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "`", "~" };
    }
}
