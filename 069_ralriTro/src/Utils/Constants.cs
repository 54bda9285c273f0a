/*
 * Single characters that MainWindow refuses when typed into a name.
 */
namespace ralriTro.Utils
{
    public static class Constants
    {
        public static string[] ProhibitedSymbols = { @"\", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "`", "~" };
    }
}
