/*
 * Revit external command that reuses one modeless main window. The first run builds the window,
 * gives it a view model tied to that window and shows it modeless; later runs only activate the
 * window that is already open. A cancellation exception ends the command as Cancelled, and any
 * other exception is shown in a box and ends it as Failed.
 */
namespace norroLio
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using RenbeRia.Abstractions;
    using RenbeRia.App;
    using ModPlusAPI.Windows;
    using norroLio.Views;
    using ViewModels;

    /// <summary>
    /// Command class
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        private static MainWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(new ModPlusConnector());

                if (_window != null)
                    _window.ActivateAndExpandContent();
                else
                {
                    _window = new MainWindow();
                    // Clearing the static reference on close makes the next run build a new window
                    // instead of activating a closed one.
                    _window.Closed += (_, _) => _window = null;
                    _window.DataContext = new MainViewModel(_window);
                    RenbeRia.ModPlus.ShowModeless(_window);
                }

                return Result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
