namespace elveRa.Enums
{
    /// <summary>
    /// Горизонтальное положение
    /// </summary>
    public enum HorizontalPosition
    {
        /// <summary>
        /// У левого края
        /// </summary>
        Left,
    
        /// <summary>
        /// У права края
        /// </summary>
        Right
    }
}
