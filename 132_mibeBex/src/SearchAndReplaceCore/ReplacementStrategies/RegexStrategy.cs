/*
 * Regex strategy: the user's text is used as the pattern as is, wrapped for whole-word search when
 * set. Each replacement is expanded against its own match, so group references work.
 */
namespace SearchAndReplaceCore.ReplacementStrategies
{
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Поиск по регулярному выражению. В значении замены действуют подстановки групп ($1, ${name}...)
    /// </summary>
    public class RegexStrategy : FindAndReplacementStrategy
    {
        /// <inheritdoc />
        protected override string GetPattern(string searchValue, BaseSearchSettings searchSettings) =>
            searchSettings.WholeWord ? WholeWord(searchValue) : searchValue;

        /// <inheritdoc />
        protected override string GetReplacement(string value, StringRange range, string toReplace, BaseSearchSettings searchSettings)
        {
            // The range holds no Match, so the match is found again by rerunning the regex on the
            // original value and comparing start and length.
            var match = CreateRegex(searchSettings).Matches(value)
                .FirstOrDefault(m => m.Index == range.Start && m.Length == range.Length);
            // If no match lines up with the range, the replacement text is inserted literally,
            // without group expansion.
            return match != null ? match.Result(toReplace) : toReplace;
        }
    }
}
