using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.IO;

namespace mideDor.Services
{
    /// <summary>
    /// Порядок строк дерева листов как в диспетчере проекта: группы раньше листов, группа - по значению
    /// параметра группировки у листа, создавшего ее (или по имени), лист - по имени; в направлении сортировки
    /// организации
    /// </summary>
    public class BrowserOrganizationSorting<T> : IComparer<T>
        where T : class
    {
        private readonly Dictionary<T, (bool IsGroup, string Key)> _keys = new Dictionary<T, (bool, string)>();
        private readonly OrdinalStringComparer _comparer = new OrdinalStringComparer();
        private readonly bool _descending;

        /// <inheritdoc />
        public BrowserOrganizationSorting(BrowserOrganization browserOrganization)
        {
            _descending = browserOrganization?.SortingOrder == SortingOrder.Descending;
        }

        /// <summary>
        /// Группа упорядочивается по имени
        /// </summary>
        public void RegisterGroup(T group, string name) => _keys[group] = (true, name);

        /// <summary>
        /// Группа упорядочивается по значению последнего параметра пути группировки у листа
        /// </summary>
        public void RegisterGroup(T group, View view, IList<ElementId> groupingPath, string name)
        {
            var parameterId = groupingPath?.LastOrDefault();
            var value = view?.GetOrderedParameters().FirstOrDefault(p => p.Id == parameterId)?.AsValueString();
            _keys[group] = (true, string.IsNullOrEmpty(value) ? name : value);
        }

        /// <summary>
        /// Лист упорядочивается по имени
        /// </summary>
        public void RegisterView(T item, View view, string name) => _keys[item] = (false, name);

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
