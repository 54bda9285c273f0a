/*
 * Snapshot of an item's expanded and selected flags, to be written back later by
 * BaseVisItem.RestoreState.
 */
namespace mprVisibility.Models
{
    internal class StateCacheItem
    {
        public StateCacheItem(BaseVisItem visItem)
        {
            IsExpanded = visItem.IsExpanded;
            IsSelected = visItem.IsSelected;
        }

        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
    }
}
