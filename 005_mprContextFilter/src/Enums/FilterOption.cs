namespace mprContextFilter.Enums
{
    /// <summary>
    /// Элементы, которые фильтруются. Значения нумеруются подряд с нуля: по ним хранятся списки
    /// одинаковых параметров
    /// </summary>
    public enum FilterOption
    {
        /// <summary>
        /// Выбранные элементы
        /// </summary>
        SelectedElements,

        /// <summary>
        /// Все элементы модели по категориям и типам выбранных элементов
        /// </summary>
        AllModelElementsBySelectedElements,

        /// <summary>
        /// Все элементы на текущем виде
        /// </summary>
        AllElementsOnCurrentView,

        /// <summary>
        /// Все элементы модели
        /// </summary>
        AllElements,

        /// <summary>
        /// Найденные на текущем виде
        /// </summary>
        FoundOnView,

        /// <summary>
        /// Найденные в модели
        /// </summary>
        FoundInModel,

        /// <summary>
        /// По фильтру вида
        /// </summary>
        ByViewFilter
    }
}
