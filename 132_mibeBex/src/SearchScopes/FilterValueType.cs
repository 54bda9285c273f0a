namespace mibeBex.SearchScopes
{
    /// <summary>
    /// Вид значения фильтра спецификации
    /// </summary>
    public enum FilterValueType
    {
        /// <summary>
        /// Строка
        /// </summary>
        String,

        /// <summary>
        /// Целое число (в том числе Да/Нет)
        /// </summary>
        Integer,

        /// <summary>
        /// Число с плавающей точкой
        /// </summary>
        Double,

        /// <summary>
        /// Элемент (по имени)
        /// </summary>
        Element
    }
}
