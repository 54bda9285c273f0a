namespace jalviTec.Enums
{
    /// <summary>
    /// Порядок расстановки шпилек
    /// </summary>
    public enum StirrupLayoutType
    {
        /// <summary>
        /// В шахматном порядке
        /// </summary>
        ChessOrder,

        /// <summary>
        /// В прямом порядке
        /// </summary>
        DirectOrder
    }
}
