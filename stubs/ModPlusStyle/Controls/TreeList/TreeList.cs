// Stand-in of ModPlusStyle: a list view that shows an ITreeModel as rows of TreeNode, with expandable nodes.
namespace ModPlusStyle.Controls.TreeList
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// Дерево в виде списка с колонками
    /// </summary>
    public class TreeList : ListView
    {
        private readonly ObservableCollection<TreeNode> _rows = new ObservableCollection<TreeNode>();
        private readonly TreeNode _root;
        private ITreeModel _model;

        public TreeList()
        {
            _root = new TreeNode(this, null, null);
            ItemsSource = _rows;
        }

        /// <summary>
        /// Модель данных
        /// </summary>
        public ITreeModel Model
        {
            get => _model;
            set
            {
                _model = value;
                _root.Reset();
                _rows.Clear();
                if (_model == null)
                    return;
                foreach (var node in _root.Children)
                    _rows.Add(node);
            }
        }

        /// <summary>
        /// Узлы верхнего уровня
        /// </summary>
        public IEnumerable<TreeNode> Nodes => _root.Children;

        /// <summary>
        /// Выбранные узлы
        /// </summary>
        public IEnumerable<TreeNode> SelectedNodes => SelectedItems.OfType<TreeNode>();

        /// <summary>
        /// Раскрыть все узлы
        /// </summary>
        public void ExpandAll()
        {
            var stack = new Stack<TreeNode>(_root.Children);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                node.IsExpanded = true;
                foreach (var child in node.Children)
                    stack.Push(child);
            }
        }

        /// <summary>
        /// Свернуть все узлы
        /// </summary>
        public void CollapseAll()
        {
            foreach (var node in _root.Children)
                node.IsExpanded = false;
        }

        internal void ShowChildren(TreeNode node)
        {
            var index = _rows.IndexOf(node);
            if (index < 0)
                return;
            foreach (var row in node.VisibleDescendants())
                _rows.Insert(++index, row);
        }

        internal void HideChildren(TreeNode node)
        {
            var index = _rows.IndexOf(node);
            if (index < 0)
                return;
            while (index + 1 < _rows.Count && IsDescendant(_rows[index + 1], node))
                _rows.RemoveAt(index + 1);
        }

        private static bool IsDescendant(TreeNode node, TreeNode ancestor)
        {
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                    return true;
            }

            return false;
        }
    }
}
