namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Тип используемого армирования
    /// </summary>
    public enum ReinforcementsType
    {
        /// <summary>
        /// Область армирования
        /// </summary>
        AreaReinforcement,
        
        /// <summary>
        /// Армирование плитой
        /// </summary>
        FabricArea,

        /// <summary>
        /// Армирование сеткой
        /// </summary>
        FabricSheet,
        
        /// <summary>
        /// Армирование контуром
        /// </summary>
        PathReinforcement
    }
}
