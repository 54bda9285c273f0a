namespace mprApartmentViews.Enums
{
    /// <summary>
    /// Наличие видов квартир
    /// </summary>
    public enum ApartmentViewPresence
    {
        /// <summary>
        /// Отсутствует
        /// </summary>
        Missing,

        /// <summary>
        /// Уже существует среди видов
        /// </summary>
        Existing,

        /// <summary>
        /// Создается
        /// </summary>
        Created,

        /// <summary>
        /// Обновляется
        /// </summary>
        Updated
    }
}
