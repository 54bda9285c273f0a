/*
 * Runs as a Revit external command that keeps at most one modeless window open, held in static
 * fields. The first run builds the window, a result service and a context bound to the active
 * view. Later runs bring the existing window forward instead. On close, the context's close
 * command runs, then, through RenbeRiaEvent, its close procedure, and the fields are cleared so
 * the next run starts fresh.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Services;
using mprTagless.Views;

namespace mprTagless
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// These static fields survive between command runs; a null _mainWindow means no window is
        /// open.
        /// </summary>
        private static MainWindow? _mainWindow;
        private static MainContext? _mainContext;
        private static ResultService? _resultService;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            SafeExecute.Execute(() =>
            {
                if (_mainWindow is null)
                {
                    _mainWindow = new MainWindow();
                    _resultService = new ResultService();
                    // The context keeps the view active at first run; later runs reuse it even if
                    // another view has become active.
                    _mainContext = new MainContext(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView, _resultService, _mainWindow);
                    _mainWindow.DataContext = _mainContext;
                    ModPlus.ShowModeless(_mainWindow);
                    _mainWindow.Closed += MainWindowOnClosed;
                }
                else
                {
                    _mainWindow.ActivateAndExpandContent();
                }
            });

            return Result.Succeeded;
        }

        private void MainWindowOnClosed(object? sender, EventArgs e)
        {
            SafeExecute.Execute(() => { _mainContext?.OnClosedCommand.Execute(null); });
            SafeExecute.Execute(() =>
            {
                RenbeRiaEvent.Run(() =>
                {
                    _mainContext?.CloseProcedure();

                    _mainContext = null;
                    _resultService = null;
                    // Unsubscribing here drops the last reference from the window to this handler
                    // before the field is cleared.
                    _mainWindow!.Closed -= MainWindowOnClosed;
                    _mainWindow = null;
                });
            });
        }
    }
}
