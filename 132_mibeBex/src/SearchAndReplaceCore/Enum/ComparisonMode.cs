namespace SearchAndReplaceCore.Enum
{
    /// <summary>
    /// Способ сравнения искомого значения с текстом
    /// </summary>
    public enum ComparisonMode
    {
        /// <summary>
        /// Обычный поиск: искомый текст как часть значения
        /// </summary>
        Normal,

        /// <summary>
        /// Маски: значение целиком по шаблону, где * - любые символы, ? - один любой символ
        /// </summary>
        Masks,

        /// <summary>
        /// Регулярное выражение
        /// </summary>
        Regex
    }
}
