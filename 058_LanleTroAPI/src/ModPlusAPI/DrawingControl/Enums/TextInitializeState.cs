namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Шаг построения текста
    /// </summary>
    public enum TextInitializeState
    {
        /// <summary>
        /// Ожидается точка вставки
        /// </summary>
        SetOriginPoint,

        /// <summary>
        /// Текст построен
        /// </summary>
        Initialized
    }
}
