/*
 * Opens the sheet renumbering window as a single modeless window; a repeated start only activates
 * the open one. The static window field is the shared state: it is set when a window is built and
 * cleared in its Closed handler, which also saves settings and drops the view model's
 * subscriptions. The sheet active in Revit, if any, becomes the initial selection.
 */
namespace calsaNex
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;

    /// <summary>
    /// Перенумерация листов: немодальное окно листов проекта
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Null while no window is open; non-null means the next run reuses this window instead of
        /// building another.
        /// </summary>
        private static MainWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                if (_window != null)
                {
                    _window.Activate();
                    return Result.Succeeded;
                }

                // Assigned only on the first run in a session; later runs keep that application
                // object.
                ModPlus.UiApplication ??= commandData.Application;

                // The active sheet is the one selected in the tree
                var selectedSheetId = commandData.Application.ActiveUIDocument.ActiveGraphicalView is ViewSheet sheet ? sheet.Id : null;
                _window = new MainWindow();
                var context = new MainViewModel(commandData.Application, _window, selectedSheetId);
                // Settings are loaded before the context becomes the DataContext, so the bindings
                // first read the stored values.
                context.LoadDataFromConfigFile();
                _window.DataContext = context;
                // Close order matters: settings are written, event subscriptions removed, and then
                // the field is cleared so the next run builds a fresh window.
                _window.Closed += (_, _) =>
                {
                    context.SaveDataToConfigFile();
                    context.Unsubscribe();
                    _window = null;
                };
                ModPlus.ShowModeless(_window);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Any exception while building or showing the window is shown to the user and the
                // command reports failure.
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
