// Stand-in of AvalonDock: the docking manager, the control at the root of a docked layout; it gives its
// document pane style to the document panes under it.
namespace Xceed.Wpf.AvalonDock
{
    using System.Windows;
    using System.Windows.Controls;
    using Xceed.Wpf.AvalonDock.Controls;

    /// <summary>
    /// The root control of a docked layout
    /// </summary>
    public class DockingManager : Control
    {
        public static readonly DependencyProperty DocumentPaneControlStyleProperty = DependencyProperty.Register(
            nameof(DocumentPaneControlStyle), typeof(Style), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).ApplyDocumentPaneControlStyle()));

        /// <summary>
        /// Style of the controls that show the document panes
        /// </summary>
        public Style DocumentPaneControlStyle
        {
            get => (Style)GetValue(DocumentPaneControlStyleProperty);
            set => SetValue(DocumentPaneControlStyleProperty, value);
        }

        private void ApplyDocumentPaneControlStyle()
        {
            foreach (var paneControl in this.FindVisualChildren<LayoutDocumentPaneControl>())
                paneControl.Style = DocumentPaneControlStyle;
        }
    }
}
