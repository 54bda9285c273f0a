/*
 * Runs the Revit external command: it reports the start through Statistic, builds the main window,
 * binds a MainContext created with that same window as its data context, and shows it modally. Any
 * exception thrown while building or showing the window goes to an exception box, and the command
 * returns Failed instead of Succeeded.
 */
namespace selraLia
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using RenbeRia.App;
    using Views;

    /// <summary>
    /// Команда
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // This call sits before the try, so an exception thrown here is not handled by the
            // catch below.
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            try
            {
                var win = new MainWindow();
                var context = new ViewModels.MainContext(win);
                win.DataContext = context;
                ModPlus.ShowModal(win);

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
