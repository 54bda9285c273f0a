namespace jalviTec.Enums
{
    /// <summary>
    /// Стержни, охватываемые шпильками
    /// </summary>
    public enum StirrupGirthType
    {
        /// <summary>
        /// Горизонтальные стержни
        /// </summary>
        HorizontalBars,

        /// <summary>
        /// Вертикальные стержни
        /// </summary>
        VerticalBars
    }
}
