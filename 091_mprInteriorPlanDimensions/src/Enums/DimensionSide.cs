namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Сторона размеров
    /// </summary>
    public enum DimensionSide
    {
        /// <summary>
        /// Допустить только с одной стороны
        /// </summary>
        OneSide,

        /// <summary>
        /// Допустить с любой из сторон
        /// </summary>
        BothSides,
    }
}
