using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace miveNix.Services.TreeBuilderService
{
    /// <summary>
    /// Builds TreeView roots from flat leaves. Nodes are keyed by path segment name at each level,
    /// so leaves that share a prefix share nodes.
    /// </summary>
    public static class TreeBuilder
    {
        /// <summary>
        /// Builds a tree structure from a flat collection of leaves (<see cref="TreeLeaf"/>)
        /// </summary>
        /// <param name="leaves">Flat collection of leaves (<see cref="TreeLeaf"/>)</param>
        /// <returns>Collection of root elements ready for UI (TreeView) binding</returns>
        public static ObservableCollection<TreeItem> BuildTree(IEnumerable<TreeLeaf> leaves)
        {
            if (leaves is null)
                return new ObservableCollection<TreeItem>();

            var roots = new ObservableCollection<TreeItem>();

            foreach (var leaf in leaves)
            {
                if (leaf is null)
                    continue;

                var leafRoot = GetOrCreateLeafRoot(roots, leaf);
                if (leafRoot is null)
                    continue;

                // A one-segment path puts the leaf directly under its root node, which
                // AddLeafToParent would never do because it starts at level 1.
                if (leaf.LeafPath.Count == 1)
                {
                    leaf.Parent = leafRoot;
                    leafRoot.Children.Add(leaf);
                    continue;
                }

                AddLeafToParent(leafRoot, leaf, 1);
            }

            return roots;
        }

        private static TreeNode GetOrCreateLeafRoot(ObservableCollection<TreeItem> roots, TreeLeaf leaf)
        {
            if (leaf is null || roots is null)
                return null;

            if (leaf.LeafPath is null || leaf.LeafPath.Count == 0)
            {
                // Leaves with no path, or with a blank first segment, are added as top-level items
                // and are never grouped.
                roots.Add(leaf);
                return null;
            }

            var leafRootName = leaf.LeafPath[0];

            if (string.IsNullOrWhiteSpace(leafRootName))
            {
                roots.Add(leaf);
                return null;
            }

            var root = roots
                .OfType<TreeNode>()
                .FirstOrDefault(treeNode => treeNode.Name == leafRootName);

            if (root is null)
            {
                root = new TreeNode(leafRootName);
                roots.Add(root);
                root.Parent = null;
            }

            return root;
        }

        private static void AddLeafToParent(TreeNode parentNode, TreeLeaf leaf, int level)
        {
            if (leaf is null || parentNode is null)
                return;

            // Protection from leaves without a valid path level. Don't add
            if (leaf.LeafPath is null || (level < 0 || level >= leaf.LeafPath.Count))
                return;

            var nextNodeName = leaf.LeafPath[level];
            // A blank segment partway through the path stops the walk, so that leaf is silently
            // left out of the tree.
            if (string.IsNullOrWhiteSpace(nextNodeName))
                return;

            // For the path "Windows" - "210" - "Window_Type1", nodes are made for "Windows" and
            // "210", and the leaf is attached to the "210" node when level reaches 2, the last
            // index.
            if (level == leaf.LeafPath.Count - 1)
            {
                leaf.Parent = parentNode;
                parentNode.Children.Add(leaf);
                return;
            }

            var nextNode = parentNode.Children
                .OfType<TreeNode>()
                .FirstOrDefault(treeNode => treeNode.Name == nextNodeName);

            if (nextNode is null)
            {
                nextNode = new TreeNode(nextNodeName) { Parent = parentNode };
                parentNode.Children.Add(nextNode);
            }

            AddLeafToParent(nextNode, leaf, level + 1);
        }
    }

    public abstract class TreeItem : ModPlusAPI.Mvvm.ObservableObject
    {
            /// <summary>
            /// Text displayed in TreeView
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Parent element (root for <see cref="TreeLeaf"/> or child for <see cref="TreeNode"/>)
            /// </summary>
            public TreeNode Parent { get; set; }

            /// <summary>
            /// Checkbox state:
            /// <c>true</c>  - checked
            /// <c>false</c> - not checked
            /// <c>null</c>  - intermediate value
            /// </summary>
            public bool? IsChecked
            {
                get => _isChecked;
                set => SetIsChecked(value, true, true);
            }

            /// <summary>
            /// Retrieves the collection of child elements (for <see cref="TreeNode"/>)
            /// </summary>
            /// <remarks>
            /// <br>If you are not creating the class from <see cref="TreeNode"/>, then return the empty collection</br>
            /// </remarks>
            /// <returns> The collection of child elements (for <see cref="TreeNode"/>, for <see cref="TreeLeaf"/> returns empty collection)</returns>
            protected virtual IEnumerable<TreeItem> GetChildren() => Enumerable.Empty<TreeItem>();

        private bool? _isChecked = false;
        protected void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // This guard keeps a parent, while it is updating, from being changed back as its
            // children notify it. The same flag also makes recursion across separate items stop at
            // the item currently being updated.
            if (_isUpdating)
                return;

            if (_isChecked == value)
                return;

            try
            {
                _isUpdating = true;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));

                // An indeterminate (null) value is never pushed down to children. Children are
                // called with updateParent false so the parent is not recalculated once for every
                // child.
                if (updateChildren && value.HasValue)
                {
                    foreach (var child in GetChildren())
                        child.SetIsChecked(value, true, false);
                }

                if (updateParent)
                    Parent?.UpdateCheckStateFromChildren();
            }
            finally
            {
                _isUpdating = false;
            }
        }
        
        private bool _isUpdating;
    }
    
    public abstract class TreeLeaf : TreeItem
    {
        /// <summary>
        /// Structured path to element/group from root to final leaf.
        /// E.g.: "Windows" - "210" - "Window_Type1"
        /// </summary>
        public IReadOnlyList<string> LeafPath { get; protected set; }
    }
}
