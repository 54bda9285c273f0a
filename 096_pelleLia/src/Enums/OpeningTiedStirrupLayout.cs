namespace pelleLia.Enums
{
    /// <summary>
    /// Расположение шпилек у отверстия
    /// </summary>
    public enum OpeningTiedStirrupLayout
    {
        /// <summary>
        /// По стороне отверстия
        /// </summary>
        ByOpeningSide = 0,

        /// <summary>
        /// По длине стержней обрамления (сторона отверстия с анкеровкой)
        /// </summary>
        ByRodsSize = 1
    }
}
