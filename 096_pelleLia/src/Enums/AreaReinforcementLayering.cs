namespace pelleLia.Enums
{
    /// <summary>
    /// Разбивка фонового армирования плиты на элементы армирования по площади
    /// </summary>
    public enum AreaReinforcementLayering
    {
        /// <summary>
        /// Все фоновое армирование одним армированием по площади
        /// </summary>
        AllBackground = 0,

        /// <summary>
        /// Отдельное армирование по площади для продольного и для поперечного направления
        /// </summary>
        ByDirections = 1,

        /// <summary>
        /// Отдельное армирование по площади для каждого направления каждой сетки
        /// </summary>
        ByDirectionsInMesh = 2,

        /// <summary>
        /// Отдельное армирование по площади для каждой сетки (верхней и нижней)
        /// </summary>
        ByMesh = 3
    }
}
