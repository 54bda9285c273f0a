/*
 * Opens the Excel-to-view import window modelessly and keeps at most one instance. A static field
 * holds the open window: a second run only calls `Activate` on it, and the `Closed` handler clears
 * the field so a later run builds a new one. The view model receives the window, and its data is
 * read from the current Revit document in the `Loaded` handler, so loading starts once the window
 * is shown. `OperationCanceledException` maps to `Cancelled`; any other exception is shown and
 * maps to `Failed`.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Enums;
using ModPlusAPI.Windows;
using fenlaLor.Enums;
using fenlaLor.Model;
using fenlaLor.View.ExcelToView;
using fenlaLor.ViewModel.ExcelToView;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia.App;
using Application = System.Windows.Application;

namespace fenlaLor.Commands
{
    /// <summary>
    /// Импорт таблиц Excel в виды
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExcelToViewCommand : IExternalCommand
    {
        /// <summary>
        /// Shared by every run of the command; it is non-null only between creating a window and
        /// that window's `Closed` event.
        /// </summary>
        private static ExcelToViewWindow _mainWindow;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
                if (_mainWindow != null)
                {
                    // A window is already open, so it is brought forward and no second view model
                    // is created.
                    _mainWindow.Activate();
                }
                else
                {
                    _mainWindow = new ExcelToViewWindow();
                    var vm = new ExcelToViewContext(_mainWindow);
                    _mainWindow.DataContext = vm;
                    // Without this reset, later runs would call `Activate` on a closed window
                    // instead of opening a new one.
                    _mainWindow.Closed += (_, _) => _mainWindow = null;
                    // Reading the document is deferred to the `Loaded` event, so it runs against
                    // the shown window rather than inside the constructor chain.
                    _mainWindow.Loaded += (_, _) => vm.LoadDataFromCurrentRevitDoc();
                    ModPlus.ShowModeless(_mainWindow);
                }

                return Result.Succeeded;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not treated as an error, so no exception box is shown.
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }

    public class ExcelToViewCommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Unlike the schedule command, no view type is required here.
            return DefaultButtonAvailability.IsCommandAvailable(applicationData, true, false, false, false);
        }
    }
}
