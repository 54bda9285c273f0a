namespace Expression.Core.Enums
{
    /// <summary>
    /// Excel range direction kind
    /// </summary>
    public enum ExcelLineKind
    {
        /// <summary>
        /// Column
        /// </summary>
        Column,
        
        /// <summary>
        /// Row
        /// </summary>
        Row
    }
}
