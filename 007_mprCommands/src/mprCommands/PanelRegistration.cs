/*
 * Registers the plugin's dockable pane with Revit under the fixed PanelGuid, the same id
 * PanelModeCommand uses to find and toggle the pane. Register builds a panel control bound to a
 * new PanelModeContext. It gives the pane a tabbed initial state at least 200 wide, makes it
 * visible by default, and hands all of this to a PanelProvider. Failures are shown in an exception
 * box and not rethrown.
 */
using System;
using Autodesk.Revit.UI;
using mprCommands.Contexts;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Windows;

namespace mprCommands
{
    using UI;
    
    public class PanelRegistration
    {
        static PanelRegistration()
        {
            PanelGuid = new Guid("4966ca24-72e7-4a38-9ba8-b9d55b79417e");
        }

        public static bool IsShown { get; set; }
        public static readonly Guid PanelGuid;
		

        public static void Register(UIApplication application)
        {
            try
            {
                var pane = new PanelModeControl { DataContext = new PanelModeContext() };
                var state = new DockablePaneState
                {
                    DockPosition = DockPosition.Tabbed, MinimumWidth = 200
                };
                var dockablePaneProviderData = new DockablePaneProviderData
                {
                    FrameworkElement = pane,
                    VisibleByDefault = true,
                    InitialState = state
                };
                var dockablePaneId = new DockablePaneId(PanelGuid);
                // The check keeps a repeated call from registering the same id twice; in that case
                // the control built above is simply dropped.
                if (!DockablePane.PaneIsRegistered(dockablePaneId))
                    application.RegisterDockablePane(dockablePaneId,
                        Language.GetPluginLocalName(ModPlusConnector.Instance),
                        new PanelProvider(dockablePaneProviderData));
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
