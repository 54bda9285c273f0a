namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения эллипса
    /// </summary>
    public enum EllipseInitializeState
    {
        /// <summary>
        /// Ожидается центр
        /// </summary>
        SetCenterPoint,

        /// <summary>
        /// Ожидается радиус по оси X
        /// </summary>
        SetRadiusX,

        /// <summary>
        /// Ожидается радиус по оси Y
        /// </summary>
        SetRadiusY,

        /// <summary>
        /// Эллипс построен
        /// </summary>
        Initialized
    }
}
