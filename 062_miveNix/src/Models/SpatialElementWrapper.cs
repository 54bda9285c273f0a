namespace miveNix.Models;

/// <summary>
/// Помещение, пространство или зона, не размещенные или не окруженные границами
/// </summary>
public class SpatialElementWrapper : WipeItem
{
    public SpatialElementWrapper(SpatialElement spatialElement)
        : base(spatialElement)
    {
        Number = spatialElement.Number;
        LevelName = spatialElement.Level?.Name ?? string.Empty;
        IsPlaced = spatialElement.Location != null;
    }

    /// <summary>
    /// Номер
    /// </summary>
    public string Number { get; }

    /// <summary>
    /// Уровень
    /// </summary>
    public string LevelName { get; }

    /// <summary>
    /// Элемент размещен (но не окружен границами)
    /// </summary>
    public bool IsPlaced { get; }

    /// <inheritdoc />
    public override bool IsMatch(string searchText) =>
        base.IsMatch(searchText) || Number.IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
}
