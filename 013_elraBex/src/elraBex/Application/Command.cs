/*
 * Runs the plugin's Revit command, which opens a single modeless main window or brings the
 * existing one forward, and offers static helpers that the window's code calls: an
 * anchoring-length dialog, a theme query, and drawing and removing red helper curves that mark
 * beam intersections in a plan view. The static _mainWindow is set when the window is built,
 * cleared by its Closed handler and read by IsDarkTheme. ShowIntersections first calls
 * RemoveModelLines, then records the new curve ids and their document in static fields, so the
 * next RemoveModelLines call can delete them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI.Windows;
using elraBex.ViewModels;
using elraBex.Views;
using RenbeRia;
using RenbeRia.App;
using ModPlusStyle;
using Autodesk.Revit.UI.Selection;
using elraBex.Models;

namespace elraBex.Application
{
    /// <inheritdoc />
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// The one open window; while it is non-null, Execute reuses it instead of creating a
        /// second window.
        /// </summary>
        private static MainWindow _mainWindow;

        /// <inheritdoc />
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Any exception is shown in an exception box and reported to Revit as Result.Failed.
            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);

                if (_mainWindow != null)
                {
                    _mainWindow.ActivateAndExpandContent();
                    // Reusing the open window skips the cache clearing below, so the services keep
                    // what they cached for that window.
                    return Result.Succeeded;
                }

                // The three services' caches are emptied only when a new window and view model are
                // about to be built.
                Reinforcement.Common.Services.RebarTypeService.Instance.ClearCache();
                Reinforcement.Common.Services.RebarShapeSearchService.Instance.ClearCache();
                Reinforcement.Common.Services.RebarKeyScheduleService.ClearCache();
                _mainWindow = new MainWindow();
                var vm = new MainViewModel(_mainWindow);
                _mainWindow.DataContext = vm;
                // Resetting the field on close makes the next Execute build a fresh window and
                // clear the caches again.
                _mainWindow.Closed += (_, _) => _mainWindow = null;
                // The window is shown modeless, so Execute returns at once while the window stays
                // open.
                ModPlus.ShowModeless(_mainWindow);

                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Ids of the temporary detail curves drawn by ShowIntersections. The list is emptied after
        /// they are deleted inside a committed transaction, or when their document is closed.
        /// </summary>
        private static readonly List<ElementId> HelpModelCurvesToDelete = [];

        /// <summary>
        /// Document the helper curves were drawn in; it need not be the active one when they are removed.
        /// </summary>
        private static Document HelpModelCurvesDocument;

        /// <summary>
        /// Задание длины выпуска в диалоговом окне
        /// </summary>
        /// <param name="includeAnchoring">Включать анкеровку в расчет</param>
        /// <param name="includeOverlap">Включать нахлест в расчет</param>
        /// <param name="rebarBarTypeWrapper">Тип арматурного стержня</param>
        /// <returns>Значение выпуска</returns>
        public static double GetAnchoringWithChangeTopMost(
            bool includeAnchoring,
            bool includeOverlap,
            Reinforcement.Common.Models.RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            // The bar type's nominal diameter in millimetres and its type name are passed to the
            // dialog, and the dialog's value is returned unchanged.
            return ModPlusAPI.Calculations.ReinforcementOverlapBox.Show(
                includeAnchoring,
                includeOverlap,
                rebarBarTypeWrapper.NominalDiameterMm,
                rebarBarTypeWrapper.RebarBarTypeName);
        }

        /// <summary>
        /// Метод, возвращающий статус темы - темная/светлая
        /// </summary>
        public static bool IsDarkTheme()
        {
            // Reads the theme from the main window's resources, so it needs _mainWindow to be set,
            // that is, the window to be open.
            return ThemeManager.GetTheme(_mainWindow.Resources).IsDark;
        }

        /// <summary>
        /// Удалить разметочные линии
        /// </summary>
        public static void RemoveModelLines()
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                var doc = HelpModelCurvesDocument;
                // The ids of a closed document are dropped. When there is nothing to delete, no
                // transaction is started, so no empty undo entry is created.
                if (doc?.IsValidObject != true)
                    HelpModelCurvesToDelete.Clear();
                if (HelpModelCurvesToDelete.Any())
                {
                    using (var t = new Transaction(doc, ModPlusAPI.Language.GetItem("h143")))
                    {
                        t.Start();
                        // Ids whose elements no longer exist in the document are filtered out
                        // before Delete. The list is cleared before Commit.
                        doc.Delete(HelpModelCurvesToDelete.Where(id => doc.GetElement(id) != null).ToList());
                        HelpModelCurvesToDelete.Clear();
                        t.Commit();
                    }
                }
            });
        }

        /// <summary>
        /// Accepts only a plan view; for any other active view it warns and draws nothing. For each
        /// beam of each intersection it draws a red detail line along the beam and a red circle
        /// around the intersection point. It then selects the beams and zooms to their area.
        /// </summary>
        public static void ShowIntersections(List<BeamsIntersection> intersections)
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            if (uiDoc.ActiveGraphicalView is not ViewPlan)
            {
                ModPlusAPI.Windows.MessageBox.Show(ModPlusAPI.Language.GetItem("re22"), MessageBoxIcon.Warning);
                return;
            }

            // RemoveModelLines runs first, so curves from an earlier call are deleted before the
            // new ids are recorded.
            RenbeRiaEvent.Run(() => 
            {
                RemoveModelLines();

                var doc = uiDoc.Document;
                // Remembering the document lets RemoveModelLines delete the curves there even
                // after another document becomes active.
                HelpModelCurvesDocument = doc;
                double allX = 0;
                double allY = 0;
                double allZ = 0;
                int intersectionsCount = intersections.Count;
                // The widest Width among all elements of every intersection sets one radius that
                // all circles share.
                double maxBeamWidth = intersections
                    .Select(wi => wi.Elements)
                    .SelectMany(list => list, (list, advancedWall) => advancedWall.Width)
                    .ToList()
                    .Max();

                var allBeams = new List<AdvancedBeam>();
                foreach (BeamsIntersection intersection in intersections)
                {
                    // The coordinate sums are divided by the intersection count below to find the
                    // zoom centre; for points (0,0,0) and (10,4,0) the centre is (5,2,0).
                    allX += intersection.IntersectionPoint.X;
                    allY += intersection.IntersectionPoint.Y;
                    allZ += intersection.IntersectionPoint.Z;
                    var beams = intersection.Elements.OfType<AdvancedBeam>();
                    // A beam that belongs to two intersections is added twice and gets a line and
                    // a circle for each of them.
                    foreach (var beam in beams)
                    {
                        allBeams.Add(beam);
                        // Each beam has its own transaction, and its curve ids are recorded before
                        // Commit.
                        using (var t = new Transaction(doc, ModPlusAPI.Language.GetItem("h142")))
                        {
                            t.Start();
                            // Create line that coincide with beam location line
                            var line = doc.Create.NewDetailCurve(doc.ActiveView, beam.LocationLine);
                            // Create circle
                            var circle = Arc.Create(
                                intersection.IntersectionPoint,
                                maxBeamWidth * 1.5,
                                0.0,
                                2 * Math.PI,
                                XYZ.BasisX,
                                XYZ.BasisY);
                            var crc = doc.Create.NewDetailCurve(doc.ActiveView, circle);
                            HelpModelCurvesToDelete.Add(line.Id);
                            HelpModelCurvesToDelete.Add(crc.Id);
                            // A red projection-line override is applied to both new curves in the
                            // active graphical view.
                            var overrideGraphicSettings = new OverrideGraphicSettings();
                            overrideGraphicSettings.SetProjectionLineColor(new Color(250, 0, 0));
                            uiDoc.ActiveGraphicalView.SetElementOverrides(line.Id, overrideGraphicSettings);
                            uiDoc.ActiveGraphicalView.SetElementOverrides(crc.Id, overrideGraphicSettings);
                            t.Commit();
                        }
                    }
                }

                // The current selection is replaced by the intersected beams.
                uiDoc.Selection.SetElementIds(allBeams.Select(w => w.Id).ToList());

                // Half the side of the zoom square is the widest beam's width times ScaleFactor
                // (10 by default); a width of 0.4 gives 4, so the square runs from centre−4 to
                // centre+4.
                double widthForZoom = allBeams.Select(w => w.Width).Max() * Settings.Instance.ScaleFactor;
                var center = new XYZ(allX / intersectionsCount, allY / intersectionsCount, allZ / intersectionsCount);
                // The open UI view of the active view is zoomed. Z is set to 0 for both rectangle
                // corners.
                uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)?.ZoomAndCenterRectangle(
                    new XYZ(center.X - widthForZoom, center.Y - widthForZoom, 0),
                    new XYZ(center.X + widthForZoom, center.Y + widthForZoom, 0));
            });
        }
    }
}
