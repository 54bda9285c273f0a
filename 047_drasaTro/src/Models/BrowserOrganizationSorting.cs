using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace drasaTro.Models
{
    /// <summary>
    /// Порядок папок и видов дерева, как в диспетчере проекта: папки по имени, виды по параметру сортировки
    /// организации (или по имени), в порядке сортировки организации
    /// </summary>
    public class BrowserOrganizationSorting
    {
        private readonly BrowserOrganization _browserOrganization;
        private readonly Dictionary<BrowserGroup, IList<ElementId>> _groupingPaths = new Dictionary<BrowserGroup, IList<ElementId>>();

        public BrowserOrganizationSorting(BrowserOrganization browserOrganization)
        {
            _browserOrganization = browserOrganization;
        }

        /// <summary>
        /// Путь группировки папки: параметр, по которому она образована
        /// </summary>
        /// <param name="folderItem">Папка вида</param>
        public static IList<ElementId> GetGroupingPath(FolderItemInfo folderItem) => new List<ElementId> { folderItem.ElementId };

        /// <summary>
        /// Запоминает папку (по первому виду в ней) для сортировки
        /// </summary>
        public void RegisterGroup(BrowserGroup group, View view, IList<ElementId> groupingPath)
        {
            if (!_groupingPaths.ContainsKey(group))
                _groupingPaths.Add(group, groupingPath);
        }

        /// <summary>
        /// Сортирует дерево группы: вложенные папки по имени, затем виды
        /// </summary>
        /// <param name="topGroup">Группа</param>
        public void Sort(BrowserGroup topGroup)
        {
            var comparer = Comparer<string>.Create(NamingUtils.CompareNames);
            var groups = topGroup.SubItems.OfType<BrowserGroup>().OrderBy(g => g.Name, comparer).ToList();
            var views = topGroup.SubItems.OfType<BrowserView>().OrderBy(v => v.Name, comparer).ToList();
            if (_browserOrganization.SortingOrder == SortingOrder.Descending)
            {
                groups.Reverse();
                views.Reverse();
            }

            topGroup.SubItems.Clear();
            foreach (var item in groups.Cast<IBrowserItem>().Concat(views))
                topGroup.SubItems.Add(item);
            foreach (var group in groups)
                Sort(group);
        }
    }
}
