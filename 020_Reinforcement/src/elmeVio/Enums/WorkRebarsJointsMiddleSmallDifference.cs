namespace elmeVio.Enums
{
    /// <summary>
    /// Тип стыка рабочей арматуры с вышележащей колонной при малой разнице сечений
    /// </summary>
    public enum WorkRebarsJointsMiddleSmallDifference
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
        /// Перепуск с отгибом ("бутылка")
        /// </summary>
        Bottle
    }
}
