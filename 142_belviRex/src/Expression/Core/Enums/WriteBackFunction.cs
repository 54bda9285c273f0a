namespace Expression.Core.Enums
{
    /// <summary>
    /// Функции записи значения
    /// </summary>
    public enum WriteBackFunction
    {
        /// <summary>
        /// AVG(@[p])
        /// </summary>
        Avg,
        
        /// <summary>
        /// FIRST(@[p],s)
        /// </summary>
        First,
        
        /// <summary>
        /// JOIN(@[p],d,f)
        /// </summary>
        Join,
        
        /// <summary>
        /// LAST(@[p],s)
        /// </summary>
        Last,
        
        /// <summary>
        /// MAX(@[p])
        /// </summary>
        Max,
        
        /// <summary>
        /// MIN(@[p])
        /// </summary>
        Min,
        
        /// <summary>
        /// SUM(@[p])
        /// </summary>
        Sum
    }
}
