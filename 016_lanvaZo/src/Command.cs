/*
 * Runs the plugin's Revit command. It reports the start through Statistic using the shared
 * ModPlusConnector instance, shows MainWindow modally for the active UI document, and turns the
 * outcome into a Revit Result.
 */
namespace lanvaZo
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Views;

    /// <summary>
    /// Команда - ModPlus - lanvaZo
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // ShowModal blocks until the window closes, so Succeeded is returned only after
                // that.
                ModPlus.ShowModal(new MainWindow(commandData.Application.ActiveUIDocument));

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                // Any other exception is shown to the user and reported to Revit as Failed.
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }
    }
}
