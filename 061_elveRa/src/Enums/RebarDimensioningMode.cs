namespace elveRa.Enums
{
    /// <summary>
    /// Способ разработки арматуры
    /// </summary>
    public enum RebarDimensioningMode
    {
        /// <summary>
        /// Создавать только размеры
        /// </summary>
        CreateDimension,
        
        /// <summary>
        /// Создавать и размеры и мультивыноски
        /// </summary>
        CreateMultiAnnotation
    }
}
