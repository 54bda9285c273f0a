// Stand-in of AvalonDock: the tab control that shows the documents of a document pane.
namespace Xceed.Wpf.AvalonDock.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Shows the documents of a pane as tabs
    /// </summary>
    public class LayoutDocumentPaneControl : TabControl
    {
    }
}
