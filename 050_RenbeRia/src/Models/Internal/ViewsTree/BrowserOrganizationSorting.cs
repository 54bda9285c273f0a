using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.IO;

namespace RenbeRia.Models.Internal.ViewsTree
{
    /// <summary>
    /// Порядок элементов дерева как в диспетчере проекта: группы раньше видов, группы - по значению
    /// параметра группировки (или имени), виды - по имени, в направлении сортировки организации
    /// </summary>
    internal class BrowserOrganizationSorting<T> : IComparer<T>
        where T : class
    {
        private readonly Dictionary<T, (bool IsGroup, string Key)> _keys = new Dictionary<T, (bool, string)>();
        private readonly OrdinalStringComparer _comparer = new OrdinalStringComparer();
        private readonly bool _descending;

        public BrowserOrganizationSorting(BrowserOrganization browserOrganization)
        {
            _descending = browserOrganization?.SortingOrder == SortingOrder.Descending;
        }

        /// <summary>
        /// Группа упорядочивается по имени
        /// </summary>
        public void RegisterGroup(T group, string name) => _keys[group] = (true, name);

        /// <summary>
        /// Группа упорядочивается по значению параметра группировки у вида, создавшего группу
        /// </summary>
        public void RegisterGroup(T group, Autodesk.Revit.DB.View view, ElementId groupingParameterId, string name)
        {
            var value = view?.GetOrderedParameters().FirstOrDefault(p => p.Id == groupingParameterId)?.AsValueString();
            _keys[group] = (true, string.IsNullOrEmpty(value) ? name : value);
        }

        /// <summary>
        /// Вид упорядочивается по имени
        /// </summary>
        public void RegisterView(T item, Autodesk.Revit.DB.View view, string name) => _keys[item] = (false, name);

        /// <inheritdoc />
        public int Compare(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            _keys.TryGetValue(x, out var kx);
            _keys.TryGetValue(y, out var ky);
            if (kx.IsGroup != ky.IsGroup)
                return kx.IsGroup ? -1 : 1;
            var result = _comparer.Compare(kx.Key ?? string.Empty, ky.Key ?? string.Empty);
            return _descending ? -result : result;
        }
    }
}
