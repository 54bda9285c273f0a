/*
 * Revit external command that toggles the plugin's dockable pane. It builds the pane id from
 * PanelRegistration.PanelGuid and shows a warning if no pane with that id is registered. Otherwise
 * it hides the pane when it is shown and shows it when it is hidden. The pane is registered by
 * PanelRegistration.Register, so the toggle depends on that having run.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Windows;
namespace mprCommands
{
using mprCommands.UI;
using mprCommands.Contexts;
using ModPlusStyle.Controls;
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class PanelModeCommand : IExternalCommand
    {
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {

                var dockablePaneId = new DockablePaneId(PanelRegistration.PanelGuid);

                // PaneIsRegistered only checks registration. A registered pane whose window is not
                // created yet can still throw from GetDockablePane, and the ArgumentException
                // handler below turns that case into the same warning.
                if (!DockablePane.PaneIsRegistered(dockablePaneId))
                {
                    MessageBox.Show(Language.GetCommonItem("panelNotRegistered"), MessageBoxIcon.Warning);
                }
                else
                {
                    var dockablePane =
                        commandData.Application.GetDockablePane(dockablePaneId);
                    if (dockablePane.IsShown())
                        dockablePane.Hide();
                    else dockablePane.Show();
                }

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException argumentException)
            {
                // Matching on Revit's message text picks out the not-yet-created pane case; any
                // other argument error goes to the exception box, and both paths return Failed.
                if (argumentException.Message.Contains("The requested dockable pane has not been created yet"))
                {
                    MessageBox.Show(Language.GetCommonItem("panelNotRegistered"), MessageBoxIcon.Warning);
                }
                else
                {
                    ExceptionBox.ShowInExceptionBox(argumentException);
                }

                return Result.Failed;
            }
            catch (OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
