namespace Expression.Core.Expression
{
    /// <summary>
    /// Localized texts of the expression library
    /// </summary>
    public interface ILanguageProvider
    {
        /// <summary>
        /// Text by its key
        /// </summary>
        /// <param name="key">Key of the text</param>
        string GetItem(string key);

        /// <summary>
        /// "Yes"
        /// </summary>
        string Yes { get; }

        /// <summary>
        /// "No"
        /// </summary>
        string No { get; }
    }
}
