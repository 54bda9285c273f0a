using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace solnoriaNumbering.Model;

/// <summary>
/// Данные листа для выбора в фильтре
/// </summary>
public class LayoutData : ObservableObject, IWindowData, ICloneable<LayoutData>
{
    private bool? _isChecked;
    private bool _isVisible;

    public LayoutData()
    {
        Name = string.Empty;
        IsChecked = false;
    }

    public LayoutData(string name, bool isChecked)
    {
        Name = name;
        IsChecked = isChecked;
    }

    /// <summary>
    /// Имя листа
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
    public LayoutData Clone()
    {
        return new LayoutData
        {
            Name = Name,
            IsChecked = IsChecked
        };
    }
}
