namespace Reinforcement.Common.Enums
{
    /// <summary>
    /// Типы пересечений
    /// </summary>
    public enum IntersectionType
    {
        /// <summary>
        /// Не определено/не поддерживается
        /// </summary>
        Undefined,
        
        /// <summary>
        /// Угловое
        /// </summary>
        Corner,
        
        /// <summary>
        /// T-образное
        /// </summary>
        Tshaped,
        
        /// <summary>
        /// Крестообразное
        /// </summary>
        Cross
    }
}
