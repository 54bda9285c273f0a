namespace mpNumbering.Enum;

/// <summary>
/// Перечень доступных значений для BlockAttributePositionMethod
/// </summary>
public enum BlockAttributePositionMethod
{
    /// <summary>
    /// Chooses which position of a block with attributes counts as the object's place.
    /// </summary>
    AttributePosition = 0, // Приоритет на выделения на позиции атрибута
    BlockPosition = 1 // Приоритет на выделения на позиции блока        
}
