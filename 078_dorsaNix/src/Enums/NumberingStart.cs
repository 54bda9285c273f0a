namespace dorsaNix.Enums
{
    /// <summary>
    /// Начало нумерации квартир на этаже
    /// </summary>
    public enum NumberingStart
    {
        /// <summary>Квартира в указанной точке</summary>
        Point,

        /// <summary>Нижний левый угол</summary>
        BottomLeftCorner,

        /// <summary>Нижний правый угол</summary>
        BottomRightCorner,

        /// <summary>Верхний левый угол</summary>
        TopLeftCorner,

        /// <summary>Верхний правый угол</summary>
        TopRightCorner
    }
}
