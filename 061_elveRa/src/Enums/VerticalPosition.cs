namespace elveRa.Enums
{
    /// <summary>
    /// Вертикальное положение
    /// </summary>
    public enum VerticalPosition
    {
        /// <summary>
        /// У верхнего края
        /// </summary>
        Top,

        /// <summary>
        /// У нижнего края
        /// </summary>
        Bottom,
    }
}
