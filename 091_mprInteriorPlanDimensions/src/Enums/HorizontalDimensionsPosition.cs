namespace mprInteriorPlanDimensions.Enums
{
    /// <summary>
    /// Расположение горизонтальных размерных выносных линий
    /// </summary>
    public enum HorizontalDimensionsPosition
    {
        /// <summary>
        /// Внизу
        /// </summary>
        Bottom,

        /// <summary>
        /// Вверху
        /// </summary>
        Top
    }
}
