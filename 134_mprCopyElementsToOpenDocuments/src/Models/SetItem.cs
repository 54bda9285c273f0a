namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Элемент набора: группа (по имени) или элемент (по имени, категории и семейству)
/// </summary>
public class SetItem
{
    /// <summary>
    /// Элемент - группа дерева
    /// </summary>
    public bool IsGroup { get; set; }

    /// <summary>
    /// Имя
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Имя семейства
    /// </summary>
    public string FamilyName { get; set; }

    /// <summary>
    /// Имя категории
    /// </summary>
    public string CategoryName { get; set; }
}
