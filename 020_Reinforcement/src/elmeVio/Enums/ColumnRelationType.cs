namespace elmeVio.Enums
{
    /// <summary>
    /// Тип связи колонны с вышележащей колонной
    /// </summary>
    public enum ColumnRelationType
    {
        /// <summary>
        /// Верхняя колонна (выше колонны нет или её сечение не стыкуется)
        /// </summary>
        Top,

        /// <summary>
        /// Средняя колонна, сечение вышележащей меньше не более чем на 100 мм с каждой стороны
        /// </summary>
        MiddleSmallDifference,

        /// <summary>
        /// Средняя колонна, сечение вышележащей меньше на 100 мм и более с одной из сторон
        /// </summary>
        MiddleLargeDifference
    }
}
