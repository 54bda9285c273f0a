namespace ModPlusAPI.DrawingControl.Enums
{
    /// <summary>
    /// Вертикальное выравнивание текста относительно точки вставки
    /// </summary>
    public enum VerticalTextAlignment
    {
        /// <summary>
        /// Текст над точкой вставки
        /// </summary>
        Top,

        /// <summary>
        /// Середина текста на уровне точки вставки
        /// </summary>
        Center,

        /// <summary>
        /// Текст под точкой вставки
        /// </summary>
        Bottom
    }
}
