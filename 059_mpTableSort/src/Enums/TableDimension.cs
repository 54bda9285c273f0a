namespace mpTableSort.Enums;

/// <summary>
/// Enum value representing the dimension of the table
/// </summary>
public enum TableDimension
{
    /// <summary>
    /// Querying the table area range
    /// </summary>
    Area,
    
    /// <summary>
    /// Querying the area of a line
    /// </summary>
    Row,
    
    /// <summary>
    /// Querying the area of a column
    /// </summary>
    Column,
}
