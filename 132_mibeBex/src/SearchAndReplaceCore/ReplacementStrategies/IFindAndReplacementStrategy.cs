namespace SearchAndReplaceCore.ReplacementStrategies
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Способ поиска и замены
    /// </summary>
    public interface IFindAndReplacementStrategy
    {
        /// <summary>
        /// Ищет в значении <see cref="BaseSearchSettings.CurrentSearchValue"/>. Возвращает значение
        /// с метками найденных частей (см. <see cref="StringRange"/>) или null, если ничего не найдено
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="searchSettings">Настройки поиска</param>
        /// <param name="matches">Найденные части</param>
        string IsMatch(string value, BaseSearchSettings searchSettings, out List<Match> matches);

        /// <summary>
        /// Заменяет найденные части результата поиска. Возвращает новое значение или null, если
        /// результата поиска нет
        /// </summary>
        /// <param name="searchResultValue">Результат поиска (<see cref="IsMatch"/>)</param>
        /// <param name="toReplace">На что заменить</param>
        /// <param name="searchSettings">Настройки поиска</param>
        string ApplyReplacement(string searchResultValue, string toReplace, BaseSearchSettings searchSettings);
    }
}
