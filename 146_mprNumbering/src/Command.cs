/*
 * Entry point of the numbering command, which keeps at most one modeless numbering window open and
 * brings the existing one forward on a repeat call. For a new window it first makes the graphical
 * view current. On a schedule it only checks that the schedule lists elements. On any other view
 * it passes the current selection along. The window and its context are then linked, and the
 * shared reference is cleared when the window closes.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ModPlusAPI;
using mprNumbering.Context;
using mprNumbering.Models;
using mprNumbering.Services;
using mprNumbering.View;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Windows;
using ModPlusStyle.Controls;
using RenbeRia;
using Autodesk.Revit.UI;

namespace mprNumbering
{
    /// <summary>
    /// Numbering command
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Static, so it outlives a single Execute call; it stays non-null from window creation
        /// until the Closed handler below resets it.
        /// </summary>
        private static NumberingWindow _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(new ModPlusConnector());

            if (_window != null)
            {
                _window.ActivateAndExpandContent();
                return Result.Succeeded;
            }

            var uiDoc = commandData.Application.ActiveUIDocument;
            var activeView = uiDoc.ActiveGraphicalView;
            // When the active view differs from the active graphical view, the graphical one is
            // made active, so the context receives the view being drawn.
            if (uiDoc.ActiveView.Id != activeView.Id)
                uiDoc.ActiveView = activeView;

            var selectedElements = new List<Element>();

            // Если нумерация в спецификации, то проверяем, есть ли в спецификации элементы
            if (activeView is ViewSchedule schedule)
            {
                var allViewElements = new FilteredElementCollector(schedule.Document, schedule.Id)
                    .WhereElementIsNotElementType()
                    .Where(e => e.IsValidObject);
                // An empty schedule stops the command with a message rather than opening a window
                // with nothing to number.
                if (!allViewElements.Any())
                {
                    MessageBox.Show(ModPlusAPI.Language.GetItem("m2"));
                    return Result.Cancelled;
                }
            }
            else
            {
                var document = uiDoc.Document;
                // Selection is read only outside schedules; in a schedule the list passed to the
                // context stays empty.
                selectedElements.AddRange(uiDoc.Selection.GetElementIds().Select(document.GetElement));
            }

            SafeExecute.Execute(LegacySettingsConverter.Convert);

            var window = new NumberingWindow();
            var context = new NumberingContext(window, commandData.Application, activeView, selectedElements);
            window.DataContext = context;
            window.Loaded += (_, _) => context.OnLoadedCommand.Execute(null);
            // Clearing the field here is what lets the next Execute build a fresh window instead
            // of activating a closed one.
            window.Closed += (_, _) => _window = null;
            _window = window;
            window.ShowModeless();
            return Result.Succeeded;
        }
    }
}
