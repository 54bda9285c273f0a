namespace pelleLia.Enums
{
    /// <summary>
    /// Направления создаваемой фоновой арматуры
    /// </summary>
    public enum BackgroundCreate
    {
        /// <summary>
        /// Продольная и поперечная арматура
        /// </summary>
        LongitudinalAndTransverse = 0,

        /// <summary>
        /// Только продольная арматура
        /// </summary>
        OnlyLongitudinal = 1,

        /// <summary>
        /// Только поперечная арматура
        /// </summary>
        OnlyTransverse = 2
    }
}
