namespace mprApartmentViews.Enums
{
    /// <summary>
    /// Тип элемента ограничения
    /// </summary>
    public enum BoundaryElementType
    {
        /// <summary>
        /// Стена
        /// </summary>
        Wall,

        /// <summary>
        /// Семейство
        /// </summary>
        FamilyInstance,

        /// <summary>
        /// Линии разделения
        /// </summary>
        SeparatorLine,

        /// <summary>
        /// Связь
        /// </summary>
        Link,

        /// <summary>
        /// Пустой элемент
        /// </summary>
        Empty
    }
}
