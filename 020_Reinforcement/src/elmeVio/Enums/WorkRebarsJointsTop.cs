namespace elmeVio.Enums
{
    /// <summary>
    /// Тип стыка рабочей арматуры верхней колонны
    /// </summary>
    public enum WorkRebarsJointsTop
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
        /// Загибы в плите перекрытия
        /// </summary>
        BendsInPlate
    }
}
