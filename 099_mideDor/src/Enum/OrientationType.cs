namespace mideDor.Enum
{
    /// <summary>
    /// Ориентация листа
    /// </summary>
    public enum OrientationType
    {
        /// <summary>
        /// Книжная
        /// </summary>
        Portrait,

        /// <summary>
        /// Альбомная
        /// </summary>
        Landscape
    }
}
