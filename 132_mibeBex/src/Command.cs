/*
 * Shows the tool's main window as a modeless window and keeps at most one open. The first call
 * builds it with a MainContext over the Revit application, and later calls only activate it. Any
 * exception is shown in an exception box and reported to Revit as Failed.
 */
namespace mibeBex
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using RenbeRia.App;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Shared across invocations of the command; it is null whenever no window is open.
        /// </summary>
        private static MainWindow _win;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());
            try
            {
                if (_win == null)
                {
                    _win = new MainWindow();
                    _win.DataContext = new MainContext(commandData.Application, _win);
                    // Clearing the field on close lets the next call build a fresh window instead
                    // of activating a closed one.
                    _win.Closed += (_, _) => _win = null;
                    ModPlus.ShowModeless(_win);
                }
                else
                {
                    _win.Activate();
                }

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
