namespace pelteTra.Enums
{
    /// <summary>
    /// Слой создаваемой мультивыноски
    /// </summary>
    public enum LayerSource
    {
        /// <summary>
        /// Слой линий исходной выноски
        /// </summary>
        Leader,

        /// <summary>
        /// Слой исходного текста
        /// </summary>
        Text,

        /// <summary>
        /// Указанный слой
        /// </summary>
        Specified
    }
}
