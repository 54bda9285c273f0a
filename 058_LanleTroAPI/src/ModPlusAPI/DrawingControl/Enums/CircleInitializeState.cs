namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения окружности
    /// </summary>
    public enum CircleInitializeState
    {
        /// <summary>
        /// Ожидается центр
        /// </summary>
        SetCenterPoint,

        /// <summary>
        /// Ожидается точка радиуса
        /// </summary>
        SetRadius,

        /// <summary>
        /// Окружность построена
        /// </summary>
        Initialized
    }
}
