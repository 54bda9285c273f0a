using System.Collections.Generic;

namespace mprCopyElementsToOpenDocuments.Models;

/// <summary>
/// Набор: отмеченные элементы и группы дерева, сохраненные под именем
/// </summary>
public class Set
{
    /// <summary>
    /// Имя набора
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Элементы набора
    /// </summary>
    public List<SetItem> Items { get; set; } = new List<SetItem>();
}
