namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения дуги по трем точкам
    /// </summary>
    public enum ArcInitializeState
    {
        /// <summary>
        /// Ожидается первая точка
        /// </summary>
        SetFirstPoint,

        /// <summary>
        /// Ожидается вторая точка (на дуге)
        /// </summary>
        SetSecondPoint,

        /// <summary>
        /// Ожидается третья точка
        /// </summary>
        SetThirdPoint,

        /// <summary>
        /// Дуга построена
        /// </summary>
        Initialized
    }
}
