// Stand-in of AvalonDock: a document content of a layout.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// A document of a layout
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }
}
