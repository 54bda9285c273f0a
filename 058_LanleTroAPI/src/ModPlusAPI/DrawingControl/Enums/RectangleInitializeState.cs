namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения прямоугольника
    /// </summary>
    public enum RectangleInitializeState
    {
        /// <summary>
        /// Ожидается первый угол
        /// </summary>
        SetFirstPoint,

        /// <summary>
        /// Ожидается противоположный угол
        /// </summary>
        SetSecondPoint,

        /// <summary>
        /// Прямоугольник построен
        /// </summary>
        Initialized
    }
}
