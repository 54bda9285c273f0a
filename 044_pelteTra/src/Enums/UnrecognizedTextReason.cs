namespace pelteTra.Enums
{
    /// <summary>
    /// Причина, по которой текст не преобразован в мультивыноску
    /// </summary>
    public enum UnrecognizedTextReason
    {
        /// <summary>
        /// Пустой текст
        /// </summary>
        Empty,

        /// <summary>
        /// Текст не лежит в плоскости XY
        /// </summary>
        NotInXyPlane,

        /// <summary>
        /// Для текста не найдена выноска
        /// </summary>
        NoLeader
    }
}
