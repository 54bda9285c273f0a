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
        Parameters,

        /// <summary>Категории и параметры (то же, что <see cref="CategoriesAndParameters"/>)</summary>
        All = CategoriesAndParameters,

        /// <summary>Категории и параметры (то же, что <see cref="CategoriesAndParameters"/>)</summary>
        Both = CategoriesAndParameters,

        /// <summary>Только категории (то же, что <see cref="Categories"/>)</summary>
        OnlyCategories = Categories,

        /// <summary>Только категории (то же, что <see cref="Categories"/>)</summary>
        Category = Categories,

        /// <summary>Только параметры (то же, что <see cref="Parameters"/>)</summary>
        OnlyParameters = Parameters,

        /// <summary>Только параметры (то же, что <see cref="Parameters"/>)</summary>
        Parameter = Parameters
    }
}
