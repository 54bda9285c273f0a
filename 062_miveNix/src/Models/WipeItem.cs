using ModPlusAPI.Mvvm;

namespace miveNix.Models;

/// <summary>
/// Элемент модели в списке очистки: видим, пока подходит под строку поиска
/// </summary>
public abstract class WipeItem : ObservableObject
{
    private bool _isVisible = true;

    protected WipeItem(Element element)
    {
        Id = element.Id;
        Name = element.Name;
    }

    /// <summary>
    /// Идентификатор элемента
    /// </summary>
    public ElementId Id { get; }

    /// <summary>
    /// Имя
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Элемент подходит под строку поиска
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Подходит ли элемент под строку поиска (пустая строка - все)
    /// </summary>
    /// <param name="searchText">Строка поиска</param>
    public virtual bool IsMatch(string searchText) =>
        string.IsNullOrWhiteSpace(searchText) || Name.IndexOf(searchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
}
