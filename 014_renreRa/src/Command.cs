/*
 * Opens the room finishing window each time the command runs, as a new modeless window with a new
 * MainViewModel as its DataContext. Loading and closing of the window are forwarded to the view
 * model's commands. Errors while setting up the window are shown in a box and reported as a failed
 * command.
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
    /// Отделка помещений по конфигурациям условий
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
                // Statistics are sent before the window is built, so a start that fails is still
                // counted.
                Statistic.SendCommandStarting(ModPlusConnector.Instance);

                // Окно немодальное: построение идёт через внешнее событие. Конфигурации загружаются при открытии
                // окна и сохраняются при его закрытии
                var viewModel = new MainViewModel();
                var window = new MainWindow { DataContext = viewModel };
                // The load command receives the window itself, while the closing command receives
                // nothing.
                window.Loaded += (_, _) => viewModel.OnLoadedCommand.Execute(window);
                window.Closing += (_, _) => viewModel.OnClosingCommand.Execute(null);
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
