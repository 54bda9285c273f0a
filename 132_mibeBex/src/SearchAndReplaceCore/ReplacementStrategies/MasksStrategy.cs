namespace SearchAndReplaceCore.ReplacementStrategies
{
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Поиск по маске: значение целиком, где * - любые символы (в том числе ни одного), ? - один любой символ.
    /// Найденное значение заменяется целиком
    /// </summary>
    public class MasksStrategy : FindAndReplacementStrategy
    {
        /// <inheritdoc />
        protected override string GetPattern(string searchValue, BaseSearchSettings searchSettings)
        {
            var body = string.Concat(searchValue.Select(c => c switch
            {
                '*' => "[\\s\\S]*",
                '?' => "[\\s\\S]",
                _ => Regex.Escape(c.ToString())
            }));
            return $"^{body}$";
        }
    }
}
