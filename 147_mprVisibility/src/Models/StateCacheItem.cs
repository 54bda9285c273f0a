/*
 * Snapshot of a tree item's expanded and selected flags, copied once when built from the item.
 * Later changes to the item are not reflected.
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
