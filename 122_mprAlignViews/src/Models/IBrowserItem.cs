/*
 * Shared contract letting list code toggle visibility and checking and read names.
 */
namespace mprAlignViews.Models
{
    public interface IBrowserItem
    {
        bool IsVisible { get; set; }
        bool IsChecked { get; set; }
        string Name { get; }
    }
}
