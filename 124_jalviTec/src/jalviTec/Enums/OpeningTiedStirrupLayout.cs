namespace jalviTec.Enums
{
    /// <summary>
    /// Расположение вязаных хомутов у проема
    /// </summary>
    public enum OpeningTiedStirrupLayout
    {
        /// <summary>
        /// Вдоль стороны проема
        /// </summary>
        ByOpeningSide,

        /// <summary>
        /// Параллельно стержням
        /// </summary>
        Parallel
    }
}
