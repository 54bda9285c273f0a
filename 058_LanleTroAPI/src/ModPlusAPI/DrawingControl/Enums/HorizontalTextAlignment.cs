namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Горизонтальное выравнивание текста относительно точки вставки
    /// </summary>
    public enum HorizontalTextAlignment
    {
        /// <summary>
        /// Текст начинается в точке вставки
        /// </summary>
        Left,

        /// <summary>
        /// Середина текста в точке вставки
        /// </summary>
        Center,

        /// <summary>
        /// Текст заканчивается в точке вставки
        /// </summary>
        Right
    }
}
