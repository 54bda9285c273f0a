/*
 * Opens the plugin's main window as a modeless Revit window and keeps at most one open at a time
 * through a static field. Running the command again while that window exists only activates and
 * expands it. Closing the window clears the field, so the next run builds a new window with a new
 * MainContext. Revit cancellation maps to Cancelled, and any other exception is shown in an
 * exception box and reported as Failed.
 */
using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.Abstractions;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Windows;
using mprTypeManager.DataContexts;
using mprTypeManager.Views;

// ReSharper disable CheckNamespace
namespace mprTypeManager
// ReSharper restore CheckNamespace
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        private static MainWindow? _window;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(new ModPlusConnector());
                if (_window is not null)
                {
                    _window.ActivateAndExpandContent();
                    return Result.Succeeded;
                }

                _window = new MainWindow();
                // Clearing the field on close lets the next Execute build a fresh window instead
                // of trying to reactivate a closed one.
                _window.Closed += (_, _) => _window = null;
                _window.DataContext = new MainContext(_window);

                RenbeRia.ModPlus.ShowModeless(_window);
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
