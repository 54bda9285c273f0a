namespace pelleLia.Enums
{
    /// <summary>
    /// Тип контура грани плиты
    /// </summary>
    public enum BoundaryType
    {
        /// <summary>
        /// Внешний контур плиты
        /// </summary>
        SlabOuter = 0,

        /// <summary>
        /// Контур отверстия, как он есть на грани плиты
        /// </summary>
        HoleOrigin = 1,

        /// <summary>
        /// Контур отверстия по направлениям армирования (описанный прямоугольник)
        /// </summary>
        HoleBoundingBox = 2
    }
}
