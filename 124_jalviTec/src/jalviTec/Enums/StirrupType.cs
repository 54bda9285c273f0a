namespace jalviTec.Enums
{
    /// <summary>
    /// Тип противоподъемных шпилек
    /// </summary>
    public enum StirrupType
    {
        /// <summary>
        /// С-образные
        /// </summary>
        Cshaped,

        /// <summary>
        /// S-образные
        /// </summary>
        Sshaped
    }
}
