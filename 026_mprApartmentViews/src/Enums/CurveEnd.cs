namespace mprApartmentViews.Enums
{
    /// <summary>
    /// Конец кривой
    /// </summary>
    public enum CurveEnd
    {
        /// <summary>
        /// Начало линии
        /// </summary>
        Start,

        /// <summary>
        /// Конец линии
        /// </summary>
        End
    }
}
