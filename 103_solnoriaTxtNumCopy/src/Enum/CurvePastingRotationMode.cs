namespace solnoriaTxtNumCopy.Enum
{
    /// <summary>
    /// Вариант ориентации при вставке по кривой
    /// </summary>
    public enum CurvePastingRotationMode
    {
        /// <summary>
        /// Исходный угол
        /// </summary>
        NoRotation,
        /// <summary>
        /// По кривой
        /// </summary>
        AlignWithCurve,
        /// <summary>
        /// Перпендикулярно кривой влево
        /// </summary>
        PerpendicularToCurveLeft,
        /// <summary>
        /// Перпендикулярно кривой вправо
        /// </summary>
        PerpendicularToCurveRight
    }
}
