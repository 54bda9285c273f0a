namespace SearchAndReplaceCore.ReplacementStrategies
{
    using Enum;

    /// <summary>
    /// Выбор способа поиска и замены по настройкам
    /// </summary>
    public static class FindAndReplacementStrategyFactory
    {
        /// <summary>
        /// Способ поиска и замены для <see cref="BaseSearchSettings.ComparisonMode"/>
        /// </summary>
        /// <param name="searchSettings">Настройки поиска</param>
        public static IFindAndReplacementStrategy CreateStrategy(BaseSearchSettings searchSettings)
        {
            switch (searchSettings.ComparisonMode)
            {
                case ComparisonMode.Masks:
                    return new MasksStrategy();
                case ComparisonMode.Regex:
                    return new RegexStrategy();
                default:
                    return new NormalStrategy();
            }
        }
    }
}
