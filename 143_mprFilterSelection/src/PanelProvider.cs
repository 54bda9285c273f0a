/*
 * Adapts prepared pane settings to Revit's provider interface. When Revit calls SetupDockablePane,
 * the six settings captured in d are copied onto the data object Revit supplies. No other
 * properties are copied.
 */
using Autodesk.Revit.UI;

namespace mprFilterSelection;

public class PanelProvider(DockablePaneProviderData d) : IDockablePaneProvider
{
    public void SetupDockablePane(DockablePaneProviderData data)
    {
        data.FrameworkElement = d.FrameworkElement;
        data.ContextualHelp = d.ContextualHelp;
        data.EditorInteraction = d.EditorInteraction;
        data.FrameworkElementCreator = d.FrameworkElementCreator;
        data.InitialState = d.InitialState;
        data.VisibleByDefault = d.VisibleByDefault;
    }
}
