/*
 * Revit command that shows the elevation-mark settings window modally and returns Succeeded when
 * it closes. The start is reported to statistics first. Revit's OperationCanceledException returns
 * Cancelled, and any other exception is shown in an error box and returns Failed.
 */
namespace mprElevations
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using RenbeRia;
    using ViewModels;
    using Views;

    /// <summary>
    /// Высотные отметки выбранных элементов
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

                // The window is modal, so the marks are created in the command's API context.
                var window = new MainWindow { DataContext = new MainContext() };
                ModPlus.ShowModal(window);
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // This specific catch must come before the general Exception handler for
                // cancellation to be reported as Cancelled rather than as an error.
                return Result.Cancelled;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
