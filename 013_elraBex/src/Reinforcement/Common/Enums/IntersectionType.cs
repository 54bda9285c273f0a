namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Определение типа пересечения
    /// </summary>
    public enum IntersectionType
    {
        /// <summary>
        /// Тип пересечения не определен. Ошибка!
        /// </summary>
        Undefined = 0,
        
        /// <summary>
        /// Пересечение типа Угловое (Corner)
        /// </summary>
        Corner = 1,

        /// <summary>
        /// Пересечение типа T (Tshaped)
        /// </summary>
        Tshaped = 2,

        /// <summary>
        /// Пересечение типа Крест (Cross)
        /// </summary>
        Cross = 3
    }
}
