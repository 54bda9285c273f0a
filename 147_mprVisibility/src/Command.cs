/*
 * Toggles the plugin's dockable panel, showing it when hidden and hiding it when shown, by the
 * panel id it shares with PanelRegistration.
 */
namespace mprVisibility
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Показать или скрыть панель плагина
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                var dockablePaneId = new DockablePaneId(PanelRegistration.PanelGuid);
                // The panel exists only after the idle-time registration. Before that, or if
                // registration failed, the user gets a warning and the command fails.
                if (!DockablePane.PaneIsRegistered(dockablePaneId))
                {
                    MessageBox.Show(Language.GetCommonItem("panelNotRegistered"), MessageBoxIcon.Warning);
                    return Result.Failed;
                }

                var dockablePane = commandData.Application.GetDockablePane(dockablePaneId);
                if (dockablePane.IsShown())
                    dockablePane.Hide();
                else
                    dockablePane.Show();

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Any error is shown to the user and reported as a failure, and message is left
                // unchanged.
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
