namespace ModPlus.Enums
{
    /// <summary>
    /// Какие части фильтра показывает элемент управления
    /// </summary>
    public enum EntityFilterControlScope
    {
        /// <summary>
        /// Типы и атрибуты
        /// </summary>
        CategoriesAndParameters,

        /// <summary>
        /// Только типы
        /// </summary>
        Categories,

        /// <summary>
        /// Только атрибуты
        /// </summary>
        Parameters
    }
}
