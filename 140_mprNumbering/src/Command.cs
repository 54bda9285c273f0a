/*
 * Runs the numbering command with at most one modeless window, so a second run only activates the
 * open one. Otherwise it switches to the active graphical view and gathers the elements to number.
 * In a schedule these are the valid non-type elements it shows, and in other views the current
 * selection. It then converts older settings and binds a NumberingContext to a new window.
 */
using System.Linq;

namespace mprNumbering
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Context;
    using mprNumbering.View;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Windows;

    /// <summary>
    /// Main command class
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Non-null while a window is open; the Closed handler resets it, so the next run creates a
        /// new window.
        /// </summary>
        private static NumberingWindow? _window;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Statistic.SendCommandStarting(ModPlusConnector.Instance);

            if (_window is not null)
            {
                _window.ActivateAndExpandContent();
                return Result.Succeeded;
            }

            var uiDocument = commandData.Application.ActiveUIDocument;

            if (uiDocument is null ||
                uiDocument.ActiveView is null)
                return Result.Cancelled;

            var activeView = uiDocument.ActiveView;

            var activeGraphicalView = uiDocument.ActiveGraphicalView;

            // Element gathering and the context below both use the graphical view, so the UI is
            // switched to match it.
            if (activeView.Id != activeGraphicalView.Id)
                uiDocument.ActiveView = activeGraphicalView;

            IEnumerable<Element> elementsToNumbering;

            if (activeGraphicalView is ViewSchedule viewSchedule)
            {
                elementsToNumbering = new FilteredElementCollector(
                        viewSchedule.Document, viewSchedule.Id)
                    .WhereElementIsNotElementType().Where(e => e.IsValidObject);

                // An empty schedule stops here with a message and Failed, before any window
                // exists.
                if (!elementsToNumbering.Any())
                {
                    MessageBox.Show(ModPlusAPI.Language.GetItem(ModPlusConnector.Instance.Name, "m2"));
                    return Result.Failed;
                }
            }
            else
            {
                var doc = uiDocument.Document;

                if (doc is null)
                    return Result.Failed;

                // An empty selection is not rejected; the window still opens, with no elements.
                elementsToNumbering = new List<Element>();

                ((List<Element>)elementsToNumbering)
                    .AddRange(uiDocument.Selection.GetElementIds().Select(doc.GetElement));
            }

            SafeExecute.Execute(Services.LegacySettingsConverter.Convert);

            _window = new NumberingWindow();

            var context = new NumberingContext(_window, commandData.Application, activeGraphicalView, elementsToNumbering);
            _window.DataContext = context;
            // The context's load command runs only after the window has finished loading.
            _window.Loaded += (_, _) => context.OnLoadedCommand.Execute(null);
            _window.Closed += (_, _) => _window = null;

            ModPlus.ShowModeless(_window);
            return Result.Succeeded;
        }
    }
}
