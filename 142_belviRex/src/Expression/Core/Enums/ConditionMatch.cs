namespace Expression.Core.Enums
{
    /// <summary>
    /// Matching condition type
    /// </summary>
    public enum ConditionMatch
    {
        /// <summary>
        /// All conditions matched
        /// </summary>
        All,
        
        /// <summary>
        /// At least one condition is met
        /// </summary>
        Any
    }
}
