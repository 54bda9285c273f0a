namespace mpNumbering.Model;

/// <summary>
/// Интерфейс для получения данных (Различные места в DWG)
/// </summary>
public interface IWindowData
{
    /// <summary>
    /// IsChecked property
    /// </summary>
    bool? IsChecked { get; set; }

    /// <summary>
    /// IsVisible property
    /// </summary>
    bool IsVisible { get; set; }

    /// <summary>
    /// Name property
    /// </summary>
    string Name { get; set; }
}
