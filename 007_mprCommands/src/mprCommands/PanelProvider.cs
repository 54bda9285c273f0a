/*
 * Dockable pane provider that copies the settings it captured at construction into the data object
 * Revit passes to SetupDockablePane. This lets PanelRegistration prepare the pane content and
 * initial state before registering.
 */
using Autodesk.Revit.UI;

namespace mprCommands
{
    public class PanelProvider : IDockablePaneProvider
    {
        private DockablePaneProviderData _d;

        public PanelProvider(DockablePaneProviderData d) => _d = d;

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = _d.FrameworkElement;
            data.ContextualHelp = _d.ContextualHelp;
            data.EditorInteraction = _d.EditorInteraction;
            data.FrameworkElementCreator = _d.FrameworkElementCreator;
            data.InitialState = _d.InitialState;
            data.VisibleByDefault = _d.VisibleByDefault;
        }
    }
}
