/*
 * Handles the main Revit button. It records the start with Statistic, then shows StartupWindow
 * modally through ModPlus. It returns Succeeded once the window closes, regardless of what
 * happened in it.
 */
namespace mprContextFilter
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia;
    using ModPlusAPI;
    using View;

    /// <inheritdoc />
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class StartupCommand : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            var window = new StartupWindow();
            ModPlus.ShowModal(window);
            return Result.Succeeded;
        }
    }
}
