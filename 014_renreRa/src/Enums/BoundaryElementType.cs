namespace renreRa.Enums
{
    /// <summary>
    /// Тип элемента ограничения помещения
    /// </summary>
    public enum BoundaryElementType
    {
        /// <summary>Стена</summary>
        Wall,

        /// <summary>Семейство</summary>
        FamilyInstance,

        /// <summary>Линии разделения</summary>
        SeparatorLine,

        /// <summary>Связь</summary>
        Link,

        /// <summary>Пустой элемент</summary>
        Empty,
    }
}
