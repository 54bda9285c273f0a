namespace elmeVio.Enums
{
    /// <summary>
    /// Тип стыка рабочей арматуры с вышележащей колонной при большой разнице сечений
    /// </summary>
    public enum WorkRebarsJointsMiddleLargeDifference
    {
        /// <summary>
        /// Без стыка
        /// </summary>
        None,

        /// <summary>
        /// Прямой перепуск
        /// </summary>
        Straight,

        /// <summary>
        /// Дополнительные стержни
        /// </summary>
        AdditionalRods
    }
}
