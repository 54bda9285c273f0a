using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace RenbeRia.Models.Internal.ViewsTree
{
    /// <summary>
    /// Группа дерева видов: папка организации диспетчера проекта или набор листов
    /// </summary>
    internal class TreeGroup : BaseTreeItem
    {
        public TreeGroup(string name, TreeGroup parentGroup, int level)
            : base(name)
        {
            ParentGroup = parentGroup;
            Level = level;
        }

        /// <summary>
        /// Родительская группа (null у групп верхнего уровня)
        /// </summary>
        public TreeGroup ParentGroup { get; }

        /// <summary>
        /// Уровень вложенности
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// Идентификатор набора листов, если группа - набор листов
        /// </summary>
        public ElementId SheetCollectionId { get; set; }

        /// <summary>
        /// Группа - набор листов
        /// </summary>
        public bool IsSheetCollection => SheetCollectionId != null && SheetCollectionId != ElementId.InvalidElementId;

        /// <summary>
        /// Вложенные группы и виды
        /// </summary>
        public ObservableCollection<BaseTreeItem> Children { get; } = new ObservableCollection<BaseTreeItem>();

        /// <summary>
        /// Отметка группы отмечает все ее элементы
        /// </summary>
        public override bool IsSelected
        {
            get => base.IsSelected;
            set
            {
                base.IsSelected = value;
                foreach (var child in Children.Where(c => c.IsVisible || c is TreeGroup))
                    child.IsSelected = value;
            }
        }

        /// <summary>
        /// Добавить элемент
        /// </summary>
        public void AddChild(BaseTreeItem item) => Children.Add(item);

        /// <summary>
        /// Все виды группы и вложенных групп, с зависимыми видами
        /// </summary>
        public IEnumerable<TreeView> GetViews()
        {
            foreach (var child in Children)
            {
                if (child is TreeGroup group)
                {
                    foreach (var view in group.GetViews())
                        yield return view;
                }
                else if (child is TreeView treeView)
                {
                    yield return treeView;
                    foreach (var depended in treeView.DependedViews)
                        yield return depended;
                }
            }
        }

        /// <summary>
        /// Упорядочить элементы группы и вложенных групп
        /// </summary>
        public void Sort(IComparer<BaseTreeItem> comparer)
        {
            var sorted = Children.OrderBy(c => c, comparer).ToList();
            Children.Clear();
            foreach (var item in sorted)
            {
                Children.Add(item);
                if (item is TreeGroup group)
                    group.Sort(comparer);
                else if (item is TreeView view)
                    view.SortDependedViews(comparer);
            }
        }
    }
}
