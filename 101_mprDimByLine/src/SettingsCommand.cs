namespace mprDimByLine
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Contexts;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using Services;
    using Views;

    /// <summary>
    /// Настройки размеров по линии: окно над контекстом, который читает команда; сохраняются при закрытии окна
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SettingsCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Statistic.SendCommandStarting(ModPlusConnector.Instance, 1);

                // the settings of an earlier version are taken over before the window saves its own
                MigrateConfigurationService.Migrate();

                var context = new SettingsContext();
                var window = new SettingsWindow { DataContext = context };
                window.Closed += (_, _) => context.SaveSettings();
                RenbeRia.ModPlus.ShowModal(window);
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
