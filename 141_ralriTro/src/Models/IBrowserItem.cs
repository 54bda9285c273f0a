namespace ralriTro.Models;

/// <summary>
/// Интерфейс элементов для поиска
/// </summary>
public interface IBrowserItem
{
    /// <summary>
    /// Видимый
    /// </summary>
    bool IsVisible { get; set; }
}
