namespace galraRio
{
    /// <summary>
    /// Константы разрезания
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Наименьшая высота части элемента (футы): разрез ближе к низу или верху элемента не выполняется
        /// </summary>
        public const double HeightTolerance = 0.01;
    }
}
