/*
 * Revit external command that records its start, wraps the active document in a main context and
 * shows the main window bound to it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using miveNix.View;
using miveNix.ViewModels;
using ModPlusAPI;
using RenbeRia;

namespace miveNix
{
    /// <summary>
    /// Очистка модели: окно с вариантами общей очистки и списками элементов для выборочного удаления
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            var context = new MainContext(commandData.Application.ActiveUIDocument.Document);
            // The window is modal, so Succeeded is returned only after it closes, whatever the
            // user did in it.
            ModPlus.ShowModal(new MainWindow { DataContext = context });
            return Result.Succeeded;
        }
    }
}
