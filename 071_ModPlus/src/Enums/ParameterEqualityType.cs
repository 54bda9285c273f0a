namespace ModPlus.Enums
{
    /// <summary>
    /// Вид сравнения значения атрибута
    /// </summary>
    public enum ParameterEqualityType
    {
        /// <summary>
        /// Равно (=)
        /// </summary>
        Equal,

        /// <summary>
        /// Не равно (&lt;&gt;)
        /// </summary>
        NotEqual,

        /// <summary>
        /// Меньше (&lt;)
        /// </summary>
        Less,

        /// <summary>
        /// Меньше или равно (&lt;=)
        /// </summary>
        LessOrEqual,

        /// <summary>
        /// Больше (&gt;)
        /// </summary>
        More,

        /// <summary>
        /// Больше или равно (&gt;=)
        /// </summary>
        MoreOrEqual,

        /// <summary>
        /// Содержит (~)
        /// </summary>
        Contains,

        /// <summary>
        /// Не содержит (!~)
        /// </summary>
        NotContains,

        /// <summary>
        /// Атрибут есть
        /// </summary>
        Presence,

        /// <summary>
        /// Атрибута нет
        /// </summary>
        Absence
    }
}
