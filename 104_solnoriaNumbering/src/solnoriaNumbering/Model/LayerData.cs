using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace solnoriaNumbering.Model;

/// <summary>
/// Данные слоя для выбора в фильтре
/// </summary>
public class LayerData : ObservableObject, IWindowData, ICloneable<LayerData>
{
    private bool? _isChecked;
    private bool _isVisible;

    public LayerData()
    {
        Name = string.Empty;
        IsChecked = false;
    }

    public LayerData(string name, bool isChecked)
    {
        Name = name;
        IsChecked = isChecked;
    }

    /// <summary>
    /// Имя слоя
    /// </summary>
    public string Name { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Не скрыт поиском в окне
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The copy is hidden until the search sets its visibility again.
    /// </summary>
    public LayerData Clone()
    {
        return new LayerData
        {
            Name = Name,
            IsChecked = IsChecked
        };
    }
}
