/*
 * Configures the dock pane by copying six settings from a prepared DockablePaneProviderData into
 * the data object passed to SetupDockablePane. These are the content element, contextual help,
 * editor interaction, element creator, initial state and default visibility.
 */
using Autodesk.Revit.UI;

namespace mprFilterSelection
{
    /// <inheritdoc />
    public class PanelProvider : IDockablePaneProvider
    {
        private readonly DockablePaneProviderData _providerData;

        /// <inheritdoc />
        public PanelProvider(DockablePaneProviderData providerData) => _providerData = providerData;

        /// <inheritdoc />
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = _providerData.FrameworkElement;
            data.ContextualHelp = _providerData.ContextualHelp;
            data.EditorInteraction = _providerData.EditorInteraction;
            data.FrameworkElementCreator = _providerData.FrameworkElementCreator;
            data.InitialState = _providerData.InitialState;
            data.VisibleByDefault = _providerData.VisibleByDefault;
        }
    }
}
