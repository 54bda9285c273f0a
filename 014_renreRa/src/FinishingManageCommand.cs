/*
 * Revit external command that shows the finishing-management window without blocking Revit. It
 * reports the start to statistics, creates the window, gives it a FinishingManageViewModel that
 * holds the window, and shows it modelessly.
 */
namespace renreRa
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using ViewModels;
    using Views;

    /// <summary>
    /// Управление отделкой помещений: выбор отделки, назначение элементов помещению и отмена назначения
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class FinishingManageCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                var window = new FinishingManageWindow();
                window.DataContext = new FinishingManageViewModel(window);
                // The command returns as soon as the window opens, so Succeeded only means the
                // window was shown. Any exception in these steps is shown in a dialog and yields
                // Failed.
                RenbeRia.ModPlus.ShowModeless(window);
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return Result.Failed;
            }
        }
    }
}
