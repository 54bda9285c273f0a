using Autodesk.Revit.DB;
using ixriDor.Models.Contracts;
using ModPlusAPI.Mvvm;

namespace ixriDor.Models;

/// <summary>
/// Обертка для уровня: горизонтальная плоскость на его отметке; отметка в списке выбирает уровень для разрезания
/// </summary>
public class LevelWrapper : ObservableObject, ISplitByElement
{
    private bool _isChecked;

    public LevelWrapper(Level level)
    {
        Id = level.Id;
        Name = level.Name;
        Z = level.ProjectElevation;
        Plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, Z));
    }

    /// <summary>
    /// Id уровня
    /// </summary>
    public ElementId Id { get; }

    /// <summary>
    /// Имя уровня
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Плоскость уровня
    /// </summary>
    public Plane Plane { get; }

    /// <summary>
    /// Отметка уровня
    /// </summary>
    public double Z { get; }

    /// <summary>
    /// Уровень выбран для разрезания
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked == value)
                return;
            _isChecked = value;
            OnPropertyChanged();
        }
    }
}
