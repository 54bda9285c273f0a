namespace jalviTec.Enums
{
    /// <summary>
    /// Сторона проема для вязаных хомутов
    /// </summary>
    public enum OpeningTiedStirrupPosition
    {
        /// <summary>
        /// Сверху
        /// </summary>
        Top,

        /// <summary>
        /// Снизу
        /// </summary>
        Bottom,

        /// <summary>
        /// Слева
        /// </summary>
        Left,

        /// <summary>
        /// Справа
        /// </summary>
        Right
    }
}
