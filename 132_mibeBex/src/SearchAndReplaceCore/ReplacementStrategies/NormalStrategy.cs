namespace SearchAndReplaceCore.ReplacementStrategies
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Обычный поиск: искомый текст как часть значения
    /// </summary>
    public class NormalStrategy : FindAndReplacementStrategy
    {
        /// <inheritdoc />
        protected override string GetPattern(string searchValue, BaseSearchSettings searchSettings)
        {
            var pattern = Regex.Escape(searchValue);
            return searchSettings.WholeWord ? WholeWord(pattern) : pattern;
        }
    }
}
