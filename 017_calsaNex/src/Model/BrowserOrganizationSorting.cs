namespace calsaNex.Model;

using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModPlusAPI.IO;

/// <summary>
/// Порядок элементов дерева листов, как в диспетчере проекта: по зарегистрированным ключам (имя папки, "номер -
/// имя" листа) в порядке сортировки организации диспетчера
/// </summary>
/// <typeparam name="T">Элемент дерева</typeparam>
public class BrowserOrganizationSorting<T> : IComparer<T>
{
    private readonly Dictionary<T, string> _keys = new();
    private readonly OrdinalStringComparer _comparer = new();
    private readonly bool _descending;

    /// <summary>
    /// Initializes a new instance of the <see cref="BrowserOrganizationSorting{T}"/> class.
    /// </summary>
    /// <param name="browserOrganization">Организация диспетчера проекта для листов</param>
    public BrowserOrganizationSorting(BrowserOrganization browserOrganization)
    {
        _descending = browserOrganization?.SortingOrder == SortingOrder.Descending;
    }

    /// <summary>Группа по пути группировки листа</summary>
    public void RegisterGroup(T group, ViewSheet sheet, string groupingPath, string name) => _keys[group] = groupingPath + "/" + name;

    /// <summary>Группа по имени</summary>
    public void RegisterGroup(T group, string name) => _keys[group] = name;

    /// <summary>Лист по ключу ("номер - имя")</summary>
    public void RegisterView(T item, ViewSheet sheet, string key) => _keys[item] = key;

    /// <inheritdoc />
    public int Compare(T x, T y)
    {
        var result = _comparer.Compare(
            x != null && _keys.TryGetValue(x, out var a) ? a : string.Empty,
            y != null && _keys.TryGetValue(y, out var b) ? b : string.Empty);
        return _descending ? -result : result;
    }
}
