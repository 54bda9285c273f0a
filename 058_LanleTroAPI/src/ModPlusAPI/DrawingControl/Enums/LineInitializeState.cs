namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения линии
    /// </summary>
    public enum LineInitializeState
    {
        /// <summary>
        /// Ожидается первая точка
        /// </summary>
        SetFirstPoint,

        /// <summary>
        /// Ожидается вторая точка
        /// </summary>
        SetSecondPoint,

        /// <summary>
        /// Линия построена
        /// </summary>
        Initialized
    }
}
