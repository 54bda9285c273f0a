namespace ralriTro.Models;

using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

/// <summary>
/// Вид (спецификация, шаблон вида) в дереве выбора
/// </summary>
public class BrowserView : ObservableObject, IBrowserItem
{
    private bool _isVisible = true;
    private bool _isChecked;
    private int _copyCount = 1;
    private string _newName = string.Empty;

    /// <summary>
    /// Инициализация нового экземпляра класса <see cref="BrowserView"/>
    /// </summary>
    /// <param name="view">Вид</param>
    /// <param name="parentGroup">Группа</param>
    public BrowserView(View view, BrowserGroup parentGroup)
    {
        View = view;
        Name = view.Name;
        ParentGroup = parentGroup;
    }

    /// <summary>
    /// Вид
    /// </summary>
    public View View { get; }

    /// <summary>
    /// Имя вида
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Родительская группа
    /// </summary>
    public BrowserGroup ParentGroup { get; }

    /// <inheritdoc />
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (value == _isVisible)
                return;
            _isVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Отмечен для копирования
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (value == _isChecked)
                return;
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    /// <summary>
    /// Количество копий
    /// </summary>
    public int CopyCount
    {
        get => _copyCount;
        set
        {
            _copyCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Новое имя (пустое - имя копии строится из имени вида)
    /// </summary>
    public string NewName
    {
        get => _newName;
        set
        {
            if (Equals(value, _newName))
                return;
            _newName = value;
            OnPropertyChanged(nameof(NewName));
        }
    }

    /// <summary>
    /// Развернуть родительские группы
    /// </summary>
    public void ExpandParents()
    {
        var parent = ParentGroup;
        while (parent != null)
        {
            parent.IsExpanded = true;
            parent = parent.ParentGroup;
        }
    }
}
