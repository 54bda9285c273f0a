namespace mprNumbering.Enums
{
    /// <summary>
    /// Пересечение со сплайном
    /// </summary>
    public enum SplineIntersectionMode
    {
        /// <summary>Только сплайн</summary>
        OnlySpline,

        /// <summary>Сплайн и ломаная его управляющих точек</summary>
        SplineAndControlPoints,

        /// <summary>Только ломаная управляющих точек</summary>
        OnlyControlPoints,
    }
}
