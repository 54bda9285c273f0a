using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace mprCopyElementsToOpenDocuments.Models.Interfaces;

/// <summary>
/// Элемент дерева браузера: группа или элемент Revit
/// </summary>
public interface IBrowserItem
{
    /// <summary>
    /// Имя
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Отметка: у группы null - отмечена часть вложенных элементов
    /// </summary>
    bool? Checked { get; set; }

    /// <summary>
    /// Развернут ли элемент в дереве
    /// </summary>
    bool IsExpanded { get; set; }

    /// <summary>
    /// Родительский элемент (null у групп верхнего уровня)
    /// </summary>
    IBrowserItem ParentBrowserItem { get; }

    /// <summary>
    /// Показываемые вложенные элементы (прошедшие поиск)
    /// </summary>
    ObservableCollection<IBrowserItem> DisplayItems { get; }

    /// <summary>
    /// Все вложенные элементы
    /// </summary>
    List<IBrowserItem> AllItems { get; }

    /// <summary>
    /// Скрыть элемент из показываемых элементов родителя
    /// </summary>
    void HideMe();
}
