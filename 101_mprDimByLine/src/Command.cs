namespace mprDimByLine
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Contexts;
    using ModPlusAPI;
    using Services;

    /// <summary>
    /// Размер по линии: пользователь указывает две точки, размер проставляется по элементам, которые пересекает
    /// линия между ними
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            // the settings of an earlier version are taken over before they are read
            MigrateConfigurationService.Migrate();

            // the service reports its errors and the cancellation of picks itself
            new DimensionsByLineService(commandData.Application, new SettingsContext()).DoWork();
            return Result.Succeeded;
        }
    }
}
