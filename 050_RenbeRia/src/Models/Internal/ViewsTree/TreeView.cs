using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace RenbeRia.Models.Internal.ViewsTree
{
    /// <summary>
    /// Вид в дереве видов
    /// </summary>
    internal class TreeView : BaseTreeItem
    {
        public TreeView(Autodesk.Revit.DB.View view, bool showTitle)
            : base(showTitle && !string.IsNullOrEmpty(view.Title) ? view.Title : view.Name)
        {
            Id = view.Id;
        }

        /// <summary>
        /// Идентификатор вида
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Зависимые виды
        /// </summary>
        public ObservableCollection<TreeView> DependedViews { get; } = new ObservableCollection<TreeView>();

        /// <summary>
        /// Добавить зависимый вид
        /// </summary>
        public void AddDependedView(TreeView view) => DependedViews.Add(view);

        /// <summary>
        /// Упорядочить зависимые виды
        /// </summary>
        public void SortDependedViews(IComparer<BaseTreeItem> comparer)
        {
            var sorted = DependedViews.OrderBy(v => v, comparer).ToList();
            DependedViews.Clear();
            foreach (var view in sorted)
                DependedViews.Add(view);
        }
    }
}
