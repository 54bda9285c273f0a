namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Тип прохода для размеров
    /// </summary>
    public enum AnalyticDimPassType
    {
        /// <summary>
        /// Если длина стен меньше 10 метров, то сквозной размер, иначе по граням примыкающих стен
        /// </summary>
        ThroughPlan,

        /// <summary>
        /// По всем граням примыкающих стен
        /// </summary>
        ByWallLength
    }
}
