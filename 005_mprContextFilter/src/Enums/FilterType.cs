namespace mprContextFilter.Enums
{
    /// <summary>
    /// Сочетание условий фильтра по значениям параметров
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Элемент проходит все условия
        /// </summary>
        And,

        /// <summary>
        /// Элемент проходит хотя бы одно условие
        /// </summary>
        Or
    }
}
