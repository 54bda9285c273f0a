namespace elmeVio.Enums
{
    /// <summary>
    /// Форма сечения колонны
    /// </summary>
    public enum ColumnProfileType
    {
        /// <summary>
        /// Форма определена не была
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Круглое сечение
        /// </summary>
        Circle = 1,

        /// <summary>
        /// Прямоугольное сечение с полостью
        /// </summary>
        HollowRectangle = 2,

        /// <summary>
        /// Прямоугольное сечение
        /// </summary>
        Rectangle = 3,

        /// <summary>
        /// Квадратное сечение
        /// </summary>
        Square = 4
    }
}
