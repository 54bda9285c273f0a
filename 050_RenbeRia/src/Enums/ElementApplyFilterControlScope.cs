namespace RenbeRia.Enums
{
    /// <summary>
    /// Что показывает элемент управления фильтром элементов
    /// </summary>
    public enum ElementApplyFilterControlScope
    {
        /// <summary>Категории и параметры</summary>
        CategoriesAndParameters,

        /// <summary>Только категории</summary>
        Categories,

        /// <summary>Только параметры</summary>
        Parameters
    }
}
