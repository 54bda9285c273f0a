namespace jalviTec.Enums
{
    /// <summary>
    /// Группа проема по размеру
    /// </summary>
    public enum WallOpeningSizeGroup
    {
        /// <summary>
        /// Малые
        /// </summary>
        Min,

        /// <summary>
        /// Средние
        /// </summary>
        Middle,

        /// <summary>
        /// Большие
        /// </summary>
        Max
    }
}
