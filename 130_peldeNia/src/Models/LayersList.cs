using System.Collections.Generic;

namespace peldeNia.Models;

/// <summary>
/// Список слоёв
/// </summary>
public class LayersList : BaseStandardItem
{
    /// <summary>
    /// Имя
    /// </summary>
    public override string Name { get; set; }
    /// <summary>
    /// Слои
    /// </summary>
    public List<LayerData> Layers { get; set; } = new List<LayerData>();
}
