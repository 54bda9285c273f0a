/*
 * Opens the modeless filter-selection window after hiding the dock pane, and keeps at most one
 * window through a static reference. A repeat call activates and expands the open window instead
 * of creating another. Any exception is shown in an exception box and reported as a failed result.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusStyle.Controls;
using mprFilterSelection.Contexts;

namespace mprFilterSelection
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        private static UI.MainWindow? _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                PanelRegistration.Hide();

                if (_mainWindow == null)
                {
                    _mainWindow = new UI.MainWindow
                    {
                        DataContext = new PanelContext(),
                    };

                    // Clearing the reference on close lets a later call build a fresh window
                    // instead of activating a closed one.
                    _mainWindow.Closed += (_, _) => _mainWindow = null;
                    RenbeRia.ModPlus.ShowModeless(_mainWindow);
                }
                else
                {
                    _mainWindow.ActivateAndExpandContent();
                }

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
