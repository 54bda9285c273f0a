namespace elveRa.Enums
{
    /// <summary>
    /// Направление основания тега
    /// </summary>
    public enum AttachedTagBaseFrom
    {
        /// <summary>
        /// Вверх
        /// </summary>
        ByTop,
        
        /// <summary>
        /// Вниз
        /// </summary>
        ByBottom,
        
        /// <summary>
        /// Влево
        /// </summary>
        ByLeft,
        
        /// <summary>
        /// Вправо
        /// </summary>
        ByRight
    }
}
