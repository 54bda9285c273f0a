namespace mideDor.Enum
{
    /// <summary>
    /// Качество растровой печати
    /// </summary>
    public enum RasterQualityType
    {
        /// <summary>
        /// Низкое
        /// </summary>
        Low,

        /// <summary>
        /// Среднее
        /// </summary>
        Medium,

        /// <summary>
        /// Высокое
        /// </summary>
        High,

        /// <summary>
        /// Презентационное
        /// </summary>
        Presentation
    }
}
