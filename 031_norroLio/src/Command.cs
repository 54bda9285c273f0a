/*
 * Opens the plugin's main window modelessly and keeps a single instance, so a repeat run only
 * reactivates the open window. A Revit cancellation maps to Cancelled, and any other exception is
 * shown in a box and reported as Failed.
 */
namespace norroLio
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using norroLio.ViewModels;
    using norroLio.Views;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    [Regeneration(RegenerationOption.Manual)]

    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Shared across runs of the command, and non-null only while the window is open.
        /// </summary>
        private static MainWindow _window;
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Sent before the reuse check, so repeat runs that only reactivate the window are
                // reported too.
                Statistic.SendCommandStarting(new ModPlusConnector());
                if (_window != null)
                {
                    _window.ActivateAndExpandContent();
                    return Result.Succeeded;
                }
                
                _window = new MainWindow();
                // Clearing the field on close lets the next run build a new window instead of
                // reactivating a closed one.
                _window.Closed += (_, _) => _window = null;
                _window.DataContext = new MainViewModel(_window);
                ModPlus.ShowModeless(_window);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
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
