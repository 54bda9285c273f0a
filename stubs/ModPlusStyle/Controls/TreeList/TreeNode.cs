// Stand-in of ModPlusStyle: one row of a TreeList; expanding it puts the rows of its children under it.
namespace ModPlusStyle.Controls.TreeList
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Узел дерева
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList _tree;
        private List<TreeNode> _children;
        private bool _isExpanded;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            _tree = tree;
            Parent = parent;
            Tag = tag;
            Level = parent == null ? -1 : parent.Level + 1;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Элемент модели, который представляет узел
        /// </summary>
        public object Tag { get; }

        /// <summary>
        /// Родительский узел
        /// </summary>
        public TreeNode Parent { get; }

        /// <summary>
        /// Уровень вложенности (0 - верхний)
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// Может ли узел быть раскрыт
        /// </summary>
        public bool IsExpandable => _tree.Model != null && _tree.Model.HasChildren(Tag);

        /// <summary>
        /// Дочерние узлы
        /// </summary>
        public IReadOnlyList<TreeNode> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = _tree.Model == null
                        ? new List<TreeNode>()
                        : _tree.Model.GetChildren(Tag).Cast<object>().Select(c => new TreeNode(_tree, this, c)).ToList();
                }

                return _children;
            }
        }

        /// <summary>
        /// Узел раскрыт
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value || (value && !IsExpandable))
                    return;
                _isExpanded = value;
                if (value)
                    _tree.ShowChildren(this);
                else
                    _tree.HideChildren(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        /// <summary>
        /// Rows shown under this node: its children and, under each expanded child, that child's rows
        /// </summary>
        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            foreach (var child in Children)
            {
                yield return child;
                if (child.IsExpanded)
                {
                    foreach (var node in child.VisibleDescendants())
                        yield return node;
                }
            }
        }

        /// <summary>
        /// Drops the built children so that they are asked of the model again
        /// </summary>
        internal void Reset()
        {
            _children = null;
            _isExpanded = false;
        }
    }
}
