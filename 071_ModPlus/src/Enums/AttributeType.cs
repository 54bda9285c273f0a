namespace ModPlus.Enums
{
    /// <summary>
    /// Вид атрибута объекта модели
    /// </summary>
    public enum AttributeType
    {
        /// <summary>
        /// Свойство
        /// </summary>
        Property,

        /// <summary>
        /// Параметр
        /// </summary>
        Parameter,

        /// <summary>
        /// Расчетная характеристика
        /// </summary>
        Quantity
    }
}
