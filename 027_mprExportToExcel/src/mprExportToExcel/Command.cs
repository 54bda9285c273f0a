/*
 * Revit command that opens the export window: it reports the start, loads the exporter library
 * from the extensions directory, then shows one modeless MainWindow bound to a MainContext, or
 * brings the open one forward. Any exception is shown in a dialog and the command reports failure.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI;
using mprExportToExcel.UI;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;

namespace mprExportToExcel
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.ReadOnly)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Only one window exists at a time; the Closed handler clears this field so the next run
        /// builds a fresh one.
        /// </summary>
        private static MainWindow _window;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);
                
                LoadHelpLib();
                
                if (_window == null)
                {
                    _window = new MainWindow();
                    _window.Closed += (_, _) => _window = null;

                    var context = new MainContext(_window, commandData.Application);

                    _window.DataContext = context;
                    RenbeRia.ModPlus.ShowModeless(_window);
                }
                else
                {
                    _window.ActivateAndExpandContent();
                }
                
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Loading errors are swallowed, so the command still opens its window when the library
        /// cannot be loaded.
        /// </summary>
        private void LoadHelpLib()
        {
            try
            {
                Assembly.LoadFrom(Path.Combine(Constants.ExtensionsDirectory, "LanleTro.BigDataExcelExporter.dll"));
            }
            catch
            {
                // ignore
            }
        }
    }
}
