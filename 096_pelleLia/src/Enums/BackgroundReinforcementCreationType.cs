namespace pelleLia.Enums
{
    /// <summary>
    /// Способ создания фоновой арматуры
    /// </summary>
    public enum BackgroundReinforcementCreationType
    {
        /// <summary>
        /// Армированием по площади
        /// </summary>
        AreaReinforcement = 0,

        /// <summary>
        /// Отдельными стержнями
        /// </summary>
        IndividualRebars = 1
    }
}
