/*
 * Registers the plugin's dockable panel with Revit under a fixed GUID, titled with the plugin's
 * localized name. It also exposes that GUID so the command can find the same panel.
 */
namespace mprVisibility
{
    using System;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Регистрация панели плагина
    /// </summary>
    public static class PanelRegistration
    {
        /// <summary>
        /// GUID панели плагина
        /// </summary>
        public static readonly Guid PanelGuid = Guid.Parse("5b0c3f8e-2a41-4d7c-9e36-8f1d2c7a6b90");

        /// <summary>
        /// Регистрация панели
        /// </summary>
        /// <param name="application">Приложение Revit</param>
        public static void Register(UIApplication application)
        {
            try
            {
                var dockablePaneId = new DockablePaneId(PanelGuid);
                // A second registration of the same id is skipped.
                if (!DockablePane.PaneIsRegistered(dockablePaneId))
                {
                    application.RegisterDockablePane(
                        dockablePaneId, Language.GetPluginLocalName(ModPlusConnector.Instance), new PanelProvider());
                }
            }
            catch (Exception exception)
            {
                // Errors are shown to the user and not rethrown, so the Idling handler that calls
                // this still completes.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }
    }
}
