namespace belviRex.Models.Report;

using ModPlusAPI.Mvvm;

/// <summary>
/// Базовый класс для элемента дерева отчета
/// </summary>
internal abstract class BaseTreeItem : ObservableObject
{
    private bool _isExpanded;

    /// <summary>
    /// Развернуть все элементы, если возможно
    /// </summary>
    public abstract void ExpandAll();

    /// <summary>
    /// Свернуть все элементы, если возможно
    /// </summary>
    public abstract void CollapseAll();

    /// <summary>
    /// Развернут ли данный элемент
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Raising no notification when the value is unchanged keeps a tree view binding from
            // looping back through the setter.
            if (_isExpanded == value)
                return;
            _isExpanded = value;
            OnPropertyChanged();
        }
    }
}
