/*
 * Provides the shared find-and-replace logic for search strategies: a subclass supplies only the
 * regex pattern and, optionally, the replacement text for one match. IsMatch runs the regex and
 * returns the value with its found ranges marked through StringRange. ApplyReplacement takes such
 * a marked value, recovers the original text and its ranges, and rebuilds the string with each
 * range replaced. The string given to ApplyReplacement is therefore expected to be one produced by
 * IsMatch.
 */
namespace SearchAndReplaceCore.ReplacementStrategies
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Поиск и замена через регулярное выражение, которое строит каждый способ
    /// </summary>
    public abstract class FindAndReplacementStrategy : IFindAndReplacementStrategy
    {
        /// <inheritdoc />
        public string IsMatch(string value, BaseSearchSettings searchSettings, out List<Match> matches)
        {
            // A null value is searched as an empty string, so an empty search value can still
            // match it.
            value ??= string.Empty;
            // The regex is rebuilt on each call from the current settings, so case and pattern
            // changes take effect at once.
            matches = CreateRegex(searchSettings).Matches(value).ToList();
            // No match returns null rather than an unmarked copy, and callers treat null as not
            // found.
            if (matches.Count == 0)
                return null;

            return StringRange.Mark(value, matches.Select(m => new StringRange(m.Index, m.Length)));
        }

        /// <inheritdoc />
        public string ApplyReplacement(string searchResultValue, string toReplace, BaseSearchSettings searchSettings)
        {
            if (searchResultValue == null)
                return null;

            var value = StringRange.GetOriginalValue(searchResultValue);
            var builder = new StringBuilder();
            var position = 0;
            // Ranges are used in the order returned; each copy below takes the text from the
            // previous range's end to this range's start, so they must come in ascending order
            // without overlap.
            foreach (var range in StringRange.GetFoundPartsPositions(searchResultValue))
            {
                // The unchanged text before this range is copied, then the replacement for the
                // range is appended; a null replacement is treated as empty.
                builder.Append(value, position, range.Start - position)
                    .Append(GetReplacement(value, range, toReplace ?? string.Empty, searchSettings));
                position = range.End;
            }

            // Appends whatever follows the last range; with no ranges the whole original value
            // comes back.
            return builder.Append(value, position, value.Length - position).ToString();
        }

        /// <summary>
        /// Регулярное выражение для <see cref="BaseSearchSettings.CurrentSearchValue"/>
        /// </summary>
        protected abstract string GetPattern(string searchValue, BaseSearchSettings searchSettings);

        /// <summary>
        /// Текст, которым заменяется найденная часть
        /// </summary>
        protected virtual string GetReplacement(string value, StringRange range, string toReplace, BaseSearchSettings searchSettings) => toReplace;

        /// <summary>
        /// Регулярное выражение поиска. Пустое искомое значение находит только пустое значение
        /// </summary>
        protected Regex CreateRegex(BaseSearchSettings searchSettings)
        {
            var options = RegexOptions.CultureInvariant;
            // Without case sensitivity IgnoreCase is added; CultureInvariant is always on, so
            // matching does not depend on the current culture.
            if (!searchSettings.CaseSensitive)
                options |= RegexOptions.IgnoreCase;

            var searchValue = searchSettings.CurrentSearchValue;
            // An empty or null search value uses ^$, which matches only an empty value, including
            // a null value that IsMatch turned into an empty string.
            return string.IsNullOrEmpty(searchValue)
                ? new Regex("^$", options)
                : new Regex(GetPattern(searchValue, searchSettings), options);
        }

        /// <summary>
        /// Шаблон, совпадающий только со словом целиком
        /// </summary>
        protected static string WholeWord(string pattern) => $@"(?<!\w)(?:{pattern})(?!\w)";
    }
}
