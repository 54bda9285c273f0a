// Stand-in of AvalonDock: a layout element that holds other layout elements.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A layout element with children
    /// </summary>
    public interface ILayoutContainer
    {
        /// <summary>
        /// Number of children
        /// </summary>
        int ChildrenCount { get; }
    }
}
