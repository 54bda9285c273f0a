using System.Collections.ObjectModel;
using System.Linq;
using ModPlusAPI.Mvvm;

namespace ixriDor.Models;

/// <summary>
/// Именованный набор фильтров: элементы, найденные хотя бы одним его условием, разрезаются или соединяются
/// </summary>
public class Configuration : ObservableObject
{
    private string _name;

    /// <summary>
    /// Имя набора
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            if (_name == value)
                return;
            _name = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Условия набора
    /// </summary>
    public ObservableCollection<Condition> Conditions { get; set; } = new();

    /// <summary>
    /// Копия набора с копиями условий
    /// </summary>
    public Configuration Clone() => new()
    {
        Name = Name,
        Conditions = new ObservableCollection<Condition>(Conditions.Select(c => c.Clone()))
    };
}
