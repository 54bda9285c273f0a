namespace mprElevations.Models
{
    /// <summary>
    /// Где ставится отметка элемента, у которого есть верх и низ
    /// </summary>
    public enum SpotDimensionPosition
    {
        /// <summary>
        /// Сверху
        /// </summary>
        Above,

        /// <summary>
        /// Снизу
        /// </summary>
        Below,

        /// <summary>
        /// Сверху и снизу
        /// </summary>
        AboveAndBelow
    }
}
