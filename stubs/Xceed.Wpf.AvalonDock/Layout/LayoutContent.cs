// Stand-in of AvalonDock: a content of a docked layout (a document or a tool), with the pane that holds it.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A content of a layout
    /// </summary>
    public abstract class LayoutContent
    {
        /// <summary>
        /// What the content shows
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// The tooltip of the content's tab
        /// </summary>
        public object ToolTip { get; set; }

        /// <summary>
        /// The container that holds the content
        /// </summary>
        public ILayoutContainer Parent { get; internal set; }
    }
}
