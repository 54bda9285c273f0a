namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Расположение вертикальных размерных выносных линий
    /// </summary>
    public enum VerticalDimensionsPosition
    {
        /// <summary>
        /// Слева
        /// </summary>
        Left,
        
        /// <summary>
        /// Справа
        /// </summary>
        Right
    }
}
