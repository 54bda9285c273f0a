namespace elraBex.Enums
{
    /// <summary>
    /// Тип проема конструктива
    /// </summary>
    public enum SpanType
    {
        /// <summary>
        /// Конец, приближенный к несущему конструктиву(колону) 
        /// </summary>
        AboveElementAtEnd,

        /// <summary>
        /// Средняя(не конечная)
        /// </summary>
        AboveMiddleElement,

        /// <summary>
        /// Свободный
        /// </summary>
        Free,

        /// <summary>
        /// Свободный конец
        /// </summary>
        FreeEnd,

        /// <summary>
        /// Свободное начало
        /// </summary>
        FreeStart
    }
}
