namespace galraRio.Enums
{
    /// <summary>
    /// Способ разрезания
    /// </summary>
    public enum SplitMethod
    {
        /// <summary>По уровням</summary>
        ByLevels,

        /// <summary>По опорным плоскостям</summary>
        ByReferencePlanes,

        /// <summary>По перекрытиям и балкам</summary>
        ByElements,

        /// <summary>По максимальной высоте части</summary>
        MaximumHeight,

        /// <summary>По точной высоте части</summary>
        ExactHeight,

        /// <summary>На заданное количество частей</summary>
        Count
    }
}
