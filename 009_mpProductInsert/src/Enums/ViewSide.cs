namespace mpProductInsert.Enums
{
    /// <summary>
    /// Вид
    /// </summary>
    public enum ViewSide
    {
        /// <summary>
        /// Сбоку
        /// </summary>
        Side,
        
        /// <summary>
        /// Спереди
        /// </summary>
        Front,
        
        /// <summary>
        /// Сверху
        /// </summary>
        Top
    }
}
