/*
 * Manages the plugin's dockable pane through one fixed GUID. Register builds the pane content with
 * its own PanelContext and registers the pane if it is not yet registered. Show and Hide look up
 * the pane by the same GUID and return early when it is not registered. The static IsShown flag
 * follows the pane's visibility after each Show or Hide, and App's document handlers also read and
 * write it to restore the pane.
 */
using System;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprFilterSelection.UI;
using Application = Autodesk.Revit.UI.UIApplication;

namespace mprFilterSelection
{
    /// <summary>
    /// Registration of plugin dock panel
    /// </summary>
    public class PanelRegistration
    {
        /// <summary>
        /// GUID of plugin pane
        /// </summary>
        public static readonly Guid PanelGuid = Guid.Parse("04d14250-29c9-41ac-a84f-b9d017772713");

        /// <summary>
        ///  Plugin panel control
        /// </summary>
        private static PanelControl? _panelControl;

        /// <summary>
        /// Panel show state
        /// </summary>
        public static bool IsShown { get; set; }

        /// <summary>
        /// Panel is successfully registered
        /// </summary>
        public static bool IsRegistered => DockablePane.PaneIsRegistered(new DockablePaneId(PanelGuid));

        /// <summary>
        /// Register panel
        /// </summary>
        /// <param name="application">Revit UIApplication</param>
        public static void Register(Application application)
        {
            // Registration errors are shown to the user and do not propagate to the Idling handler
            // that calls this.
            try
            {
                _panelControl = new PanelControl { DataContext = new Contexts.PanelContext() };
                // The pane starts hidden, docked as a tab, with a 200 minimum width; later
                // visibility comes from Show and the remembered IsShown.
                var panelProvider = new DockablePaneProviderData
                {
                    FrameworkElement = _panelControl,
                    VisibleByDefault = false,
                    InitialState = new DockablePaneState
                    {
                        DockPosition = DockPosition.Tabbed,
                        MinimumWidth = 200
                    }
                };
                var dockablePaneId = new DockablePaneId(PanelGuid);
                // Registration happens only when the GUID is not yet registered, so repeated calls
                // do not register the pane twice.
                if (!DockablePane.PaneIsRegistered(dockablePaneId))
                    application.RegisterDockablePane(dockablePaneId, Language.GetPluginLocalName(ModPlusConnector.Instance), new PanelProvider(panelProvider));
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Show dock panel
        /// </summary>
        public static void Show()
        {
            var panel = GetPane();
            if (panel == null)
                return;

            // Refreshes the context before showing so the pane opens with current data;
            // PanelControl also refreshes whenever it becomes visible.
            if (_panelControl?.DataContext is Contexts.PanelContext panelContext)
                panelContext.Refresh();

            if (!panel.IsShown()) panel.Show();
            // Read back from the pane rather than set to true, so the flag holds the actual state.
            IsShown = panel.IsShown();
        }

        /// <summary>
        /// Hide dock panel
        /// </summary>
        public static void Hide()
        {
            try
            {
                var panel = GetPane();
                if (panel == null)
                    return;

                if (panel.IsShown()) panel.Hide();
                // Cleared even when the pane was already hidden; unlike Show, any exception here
                // is swallowed.
                IsShown = false;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Registered dock pane or <c>null</c>
        /// </summary>
        private static DockablePane? GetPane()
        {
            var paneId = new DockablePaneId(PanelGuid);
            // Returns null for an unregistered pane, so Show and Hide can exit quietly; the lookup
            // uses the UiApplication held by RenbeRia.ModPlus.
            return !DockablePane.PaneIsRegistered(paneId)
                       ? null
                       : RenbeRia.ModPlus.UiApplication.GetDockablePane(paneId);
        }
    }
}
