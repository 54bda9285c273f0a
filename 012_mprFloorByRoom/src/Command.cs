/*
 * Runs the floors-by-rooms command. It reports the start and shows an alert, then stops unless the
 * active view is a floor plan. It collects parameter names from room and floor instances into two
 * static lists and gathers the pre-selected rooms. It then opens the settings window modally over
 * a Context, which reads its saved state once the window has loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using RenbeRia;
using RenbeRia.App;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using Result = Autodesk.Revit.UI.Result;

namespace mprFloorByRoom
{
    /// <summary>
    /// Создание полов по помещениям
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Наборы имен параметров для настройки фильтра - помещения
        /// </summary>
        public static List<CategoryParameterNamesItem> FromCategoryParameterNamesItems { get; private set; }

        /// <summary>
        /// Наборы имен параметров для настройки фильтра - полы
        /// </summary>
        public static List<CategoryParameterNamesItem> ToCategoryParameterNamesItems { get; private set; }

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);
            MessageBox.Show(Language.GetItem("msg10"), MessageBoxIcon.Alert);

            var uiDoc = commandData.Application.ActiveUIDocument;
            var doc = uiDoc.Document;
            // Returning Cancelled here means no window opens and the static parameter lists keep
            // the values from any earlier run.
            if (uiDoc.ActiveGraphicalView.ViewType != ViewType.FloorPlan)
            {
                MessageBox.Show(
                    Language.GetItem("msg1"),
                    MessageBoxIcon.Close);
                return Result.Cancelled;
            }

            FromCategoryParameterNamesItems = ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
                    new List<RevitBuiltInCategory>
                    {
                        new RevitBuiltInCategory(BuiltInCategory.OST_Rooms)
                    }).ToList();
            ToCategoryParameterNamesItems = ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(
                    new List<RevitBuiltInCategory>
                    {
                        new RevitBuiltInCategory(BuiltInCategory.OST_Floors)
                    }).ToList();

            // Only Room elements pass OfType, so a selection of two rooms and a wall yields two
            // rooms, and an empty selection yields an empty list.
            var preSelectedRooms = uiDoc.Selection.GetElementIds()
                .Select(id => doc.GetElement(id)).OfType<Room>().ToList();
            var context = new Context(preSelectedRooms);
            var window = new MainWindow
            {
                DataContext = context
            };
            // Reading of saved configurations is deferred to the window's Loaded event, so it
            // happens only after the window exists.
            window.Loaded += (_, _) => context.Load();
            ModPlus.ShowModal(window);
            // Succeeded is returned whatever happens inside the window, including when no floors
            // are created.
            return Result.Succeeded;
        }
    }
}
