using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using miveNix.WipeOptions;

namespace miveNix.Services.TreeBuilderService
{
    /// <summary>Уровень сворачивания дерева</summary>
    public class TreeNode : TreeItem
    {
        private bool _isExpanded;
        private bool _isVisible = true;

        /// <summary>Initializes a new instance of the <see cref="TreeNode"/> class.</summary>
        /// <param name="name">Node name</param>
        public TreeNode(string name)
        {
            Name = name;
        }

        /// <summary>Пункты, содержащиеся на выбранном уровне</summary>
        public ObservableCollection<TreeItem> Children { get; } = new ObservableCollection<TreeItem>();

        /// <summary>Gets or sets a value indicating whether the node is visible</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Skips raising PropertyChanged when the value is unchanged, so repeated search
                // passes do not notify the view needlessly.
                if (_isVisible == value)
                    return;

                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>Gets or sets a value indicating whether expanded completely</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <inheritdoc />
        protected override IEnumerable<TreeItem> GetChildren() => Children;

        /// <summary>Updates the "checked" state based on the state of child items</summary>
        public void UpdateCheckStateFromChildren()
        {
            // An empty node keeps its current checked state instead of being treated as
            // all-checked, which All() would report for an empty collection.
            if (Children.Count == 0)
                return;

            var isAllChecked = Children.All(child => child.IsChecked == true);
            var isAllUnChecked = Children.All(child => child.IsChecked == false);
            // Mixed children give null, the indeterminate state; e.g. two checked and one
            // unchecked child yield null.
            bool? fromChildren = isAllChecked ? true : isAllUnChecked ? false : (bool?)null;
            SetIsChecked(fromChildren, false, true);
        }

        /// <summary>Updates the visibility state based on the state of child items.</summary>
        /// <param name="hasQuery">true if there is a search query</param>
        /// <returns>true if child items are visible</returns>
        public bool UpdateVisibilityFromSearch(bool hasQuery)
        {
            var isVisibleFromChildren = false;
            foreach (var child in Children)
            {
                switch (child)
                {
                    case TreeNode childNode:
                        // Recurses without stopping at the first visible child, so every nested
                        // node gets its own IsVisible and IsExpanded refreshed; |= keeps a true
                        // once seen.
                        isVisibleFromChildren |= childNode.UpdateVisibilityFromSearch(hasQuery);
                        break;
                    // Only leaves that are also WipeOption add to visibility; any other leaf type
                    // matches no case and never makes this node visible.
                    case TreeLeaf _ when child is WipeOption wipeOption:
                        isVisibleFromChildren |= wipeOption.IsVisible;
                        break;
                }
            }

            IsVisible = isVisibleFromChildren;
            // A node expands only while a query is active and something below it matches; clearing
            // the query collapses every node.
            IsExpanded = hasQuery && isVisibleFromChildren;
            return isVisibleFromChildren;
        }
    }
}
