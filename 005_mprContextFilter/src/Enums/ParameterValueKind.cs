namespace mprContextFilter.Enums
{
    /// <summary>
    /// Вид значения параметра в списке значений
    /// </summary>
    public enum ParameterValueKind
    {
        /// <summary>
        /// Значение
        /// </summary>
        Value,

        /// <summary>
        /// Значение задано, но пусто
        /// </summary>
        NoValue,

        /// <summary>
        /// Значение не задано
        /// </summary>
        NotSet,

        /// <summary>
        /// У элементов нет параметра
        /// </summary>
        NoParameter,

        /// <summary>
        /// Все элементы (строка параметра)
        /// </summary>
        AllElements
    }
}
