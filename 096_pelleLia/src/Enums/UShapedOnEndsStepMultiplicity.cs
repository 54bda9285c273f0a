namespace pelleLia.Enums
{
    /// <summary>
    /// Кратность шага П-образных стержней на торцах плиты шагу стержней сетки
    /// </summary>
    public enum UShapedOnEndsStepMultiplicity
    {
        /// <summary>
        /// У каждого стержня сетки
        /// </summary>
        x1 = 0,

        /// <summary>
        /// У каждого второго стержня сетки
        /// </summary>
        x2 = 1,

        /// <summary>
        /// У каждого третьего стержня сетки
        /// </summary>
        x3 = 2,

        /// <summary>
        /// У каждого четвертого стержня сетки
        /// </summary>
        x4 = 3
    }
}
