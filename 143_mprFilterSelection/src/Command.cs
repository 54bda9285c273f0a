/*
 * Opens the plugin's main window as a single modeless instance. It first hides the dockable panel.
 * If no window exists, it creates one with a new PanelContext and shows it; otherwise it activates
 * the existing window. The static reference is cleared when the window closes, so the next run
 * builds a fresh window and context.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using ModPlusAPI.Windows;
using RenbeRia;
using mprFilterSelection.Contexts;
using mprFilterSelection.UI;
using MainWindow = mprFilterSelection.UI.MainWindow;

namespace mprFilterSelection
{
    /// <summary>
    /// Revit add-in command entry point
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Null whenever no main window is open; the Closed handler below resets it.
        /// </summary>
        private static MainWindow? _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Hide swallows its own exceptions, so a missing or unregistered pane does not
                // stop the window from opening.
                PanelRegistration.Hide();

                if (_mainWindow == null)
                {
                    _mainWindow = new MainWindow
                    {
                        DataContext = new PanelContext()
                    };

                    _mainWindow.Closed +=
                        (_, _) => _mainWindow = null;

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
                // Any failure is shown to the user and reported to Revit as Failed.
                ExceptionBox.ShowInExceptionBox(exception);

                return Result.Failed;
            }
        }
    }
}
