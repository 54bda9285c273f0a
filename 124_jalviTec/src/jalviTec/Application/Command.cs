/*
 * Opens the main window as a single modeless instance and provides static helpers that zoom the
 * active view to a wall, a floor or a set of wall intersections. Execute either reactivates the
 * window held in MainWindow or, if none is open, clears three service caches, builds the window
 * with its MainViewModel and hands over any pre-selected walls. ShowIntersections and
 * RemoveModelLines share the static list of helper curve ids and their document: each
 * ShowIntersections call first deletes the earlier curves, then records new ones. The Show helpers
 * run their view and model work inside RenbeRiaEvent.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using RenbeRia.App;
using jalviTec.Models;
using jalviTec.Revit;
using jalviTec.ViewModels;
using jalviTec.Views;
using ModPlus = RenbeRia.ModPlus;

namespace jalviTec.Application
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute; the model changes in this class
    /// happen in transactions started explicitly.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        /// <summary>
        /// Holds the one open window across command runs; null means none is open. It is set in
        /// Execute, reset by the Closed handler and read by IsDarkTheme.
        /// </summary>
        public static MainWindow MainWindow { get; private set; }

        /// <summary>
        /// Ids of the red detail curves drawn by ShowIntersections, kept between calls until
        /// RemoveModelLines deletes them.
        /// </summary>
        private static List<ElementId> HelpModelCurvesToDelete { get; } = new List<ElementId>();

        /// <summary>
        /// Document the helper curves were drawn in; it need not be the active one when they are removed.
        /// </summary>
        private static Document HelpModelCurvesDocument { get; set; }

        /// <summary>
        /// A second run while the window is open only activates it, so caches are cleared and the
        /// selection is read only when a new window is built. Any exception is shown in an
        /// exception box and the command reports Failed.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                ModPlusAPI.Statistic.SendCommandStarting(ModPlusConnector.Instance);

                if (MainWindow != null)
                {
                    MainWindow.ActivateAndExpandContent();
                }
                else
                {
                    /* Почистим статический кэш подходящих типов арматуры и кэш реинфорсмент форма,
                     * так так пользователь мог создать в текущей сессии новый тип арматуры или форм
                     */
                    Reinforcement.Common.Services.RebarTypeService.Instance.ClearCache();
                    Reinforcement.Common.Services.RebarShapeSearchService.Instance.ClearCache();
                    Reinforcement.Common.Services.RebarKeyScheduleService.ClearCache();

                    // Keeps the selected elements that WallsSelectionFilter.IsAllowableElement
                    // accepts; Cast<Wall> throws for a kept element that is not a Wall, and that
                    // lands in the catch below.
                    var selectedWalls = commandData.Application.ActiveUIDocument
                        .Selection
                        .GetElementIds()
                        .Select(commandData.Application.ActiveUIDocument.Document.GetElement)
                        .Where(WallsSelectionFilter.IsAllowableElement)
                        .Cast<Wall>()
                        .ToList();

                    MainWindow = new MainWindow();
                    MainViewModel viewModel = new MainViewModel(MainWindow);
                    MainWindow.DataContext = viewModel;
                    // Clearing the static on close makes the next Execute build a fresh window
                    // instead of activating a closed one.
                    MainWindow.Closed += (_, _) => MainWindow = null;

                    // The walls reach the view model only after the window has rendered its
                    // content; with no pre-selection no handler is attached.
                    if (selectedWalls.Any())
                        MainWindow.ContentRendered += (_, _) => viewModel.CollectWallsFromPreSelection(selectedWalls);

                    ModPlus.ShowModeless(MainWindow);
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception exception)
            {
                ModPlusAPI.Windows.ExceptionBox.ShowInExceptionBox(exception);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }

        /// <summary>
        /// Reads the theme from MainWindow's resources, so it needs an open window; with MainWindow
        /// null the call throws.
        /// </summary>
        public static bool IsDarkTheme()
        {
            return ModPlusStyle.ThemeManager.GetTheme(MainWindow.Resources).IsDark;
        }

        /// <summary>
        /// Shows the overlap box with the bar's nominal diameter in millimetres and its type name,
        /// and returns its number unchanged; WallsIntersectionReinforcementData calls it with
        /// anchoring on and overlap off.
        /// </summary>
        public static double GetAnchoringWithChangeTopMost(bool includeAnchoring, bool includeOverlap,
            Reinforcement.Common.Models.RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            return ModPlusAPI.Calculations.ReinforcementOverlapBox.Show(
                                includeAnchoring,
                                includeOverlap,
                                rebarBarTypeWrapper.NominalDiameterMm,
                                rebarBarTypeWrapper.RebarBarTypeName);
        }

        /// <summary>
        /// Selects the wall and zooms to a square centred on the midpoint of its location line,
        /// with half-side equal to half the line length plus ScaleFactor × 0.5: length 10 and
        /// ScaleFactor 10 give 5 + 5 = 10, a square 20 wide.
        /// </summary>
        public static void ShowWall(AdvancedWall advancedWall)
        {
            RenbeRiaEvent.Run(() =>
            {
                var lps = advancedWall.LocationLine.GetEndPoint(0);
                var lpe = advancedWall.LocationLine.GetEndPoint(1);
                var xs = new List<double> { lps.X, lpe.X };
                var ys = new List<double> { lps.Y, lpe.Y };
                var zs = new List<double> { lps.Z, lpe.Z };
                var delta = new List<double> { advancedWall.LocationLine.Length };
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(
                    new List<ElementId> { advancedWall.Wall.Id });
                var deltaValue = delta.Sum() / 2 + (Settings.Instance.ScaleFactor * 0.5);
                var location = new XYZ(xs.Sum() / xs.Count, ys.Sum() / ys.Count, zs.Sum() / zs.Count);
                // Zooms the open UI view of the active view. Z is set to 0 because only the plan
                // rectangle matters.
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)
                    ?.ZoomAndCenterRectangle(
                        new XYZ(location.X - deltaValue, location.Y - deltaValue, 0),
                        new XYZ(location.X + deltaValue, location.Y + deltaValue, 0));
            });
        }

        /// <summary>
        /// Zooms to the floor's bounding box in the active graphical view. A linked floor leaves
        /// the selection unchanged and has its box corners mapped into host coordinates with
        /// LinkTransform; a host floor is selected first. With no bounding box nothing is zoomed.
        /// </summary>
        public static void ShowFloor(AdvancedFloor floor)
        {
            RenbeRiaEvent.Run(() => ModPlusAPI.SafeExecute.Execute(() =>
            {
                XYZ maxZ = null;
                XYZ minZ = null;
                if (floor.IsFromLink)
                {
                    // Получить размеры объекта из связи
                    var bounding = floor.Floor.get_BoundingBox(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView);
                    if (bounding != null)
                    {
                        maxZ = floor.LinkTransform.OfPoint(bounding.Max);
                        minZ = floor.LinkTransform.OfPoint(bounding.Min);
                    }
                }
                else
                {
                    ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { floor.Floor.Id });
                    var bounding = floor.Floor.get_BoundingBox(ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView);
                    if (bounding != null)
                    {
                        maxZ = bounding.Max;
                        minZ = bounding.Min;
                    }
                }

                if (minZ != null && maxZ != null)
                {
                    // Чтобы не было краёв объекта, например, при зуме по границам града
                    var normalize = (maxZ - minZ).Normalize();
                    // The box is widened along its diagonal by ScaleFactor percent of the diagonal
                    // length at each end: a diagonal of 20 with ScaleFactor 10 moves each corner 2
                    // outward.
                    var length = maxZ.DistanceTo(minZ) * Settings.Instance.ScaleFactor / 100d;
                    var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                    uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id)?.ZoomAndCenterRectangle(
                        minZ - (normalize * length),
                        maxZ + (normalize * length));
                }
            }));
        }

        /// <summary>
        /// Works only in plan views; elsewhere it shows a message and returns before any change.
        /// For each wall of each intersection it draws the location line and a circle as red detail
        /// curves, one transaction per wall, then selects the walls and zooms around the average
        /// intersection point.
        /// </summary>
        public static void ShowIntersections(List<WallsIntersection> intersections)
        {
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            if (!(uiDoc.ActiveGraphicalView is ViewPlan))
            {
                ModPlusAPI.Windows.MessageBox.Show(
                    ModPlusAPI.Language.GetItem("re22"),
                    ModPlusAPI.Windows.MessageBoxIcon.Alert);
                return;
            }

            RenbeRiaEvent.Run(() =>
            {
                // Deletes the curves of the previous call first, so the list and document
                // afterwards refer only to this call's curves.
                RemoveModelLines();

                var doc = uiDoc.Document;
                HelpModelCurvesDocument = doc;

                double pX = 0;
                double pY = 0;
                double pZ = 0;

                var intCount = intersections.Count;

                // The largest width of any element in any intersection sets the circle radius; an
                // empty intersections list makes Max throw.
                var thickness = intersections
                    .Select(wi => wi.Elements)
                    .SelectMany(list => list.Select(advancedWall => advancedWall.Width))
                    .ToList()
                    .Max();

                List<AdvancedWall> helpWalls = new List<AdvancedWall>();

                foreach (var intersection in intersections)
                {
                    pX += intersection.IntersectionPoint.X;
                    pY += intersection.IntersectionPoint.Y;
                    pZ += intersection.IntersectionPoint.Z;

                    // Only AdvancedWall elements are drawn, and each wall gets its own circle, so
                    // an intersection of three walls draws three identical circles at the same
                    // point.
                    foreach (AdvancedWall advancedWall in intersection.Elements.OfType<AdvancedWall>())
                    {
                        helpWalls.Add(advancedWall);
                        using (Transaction t = new Transaction(doc, ModPlusAPI.Language.GetItem("h142")))
                        {
                            t.Start();
                            var wallBorderModelDetail = doc.Create.NewDetailCurve(
                                doc.ActiveView, advancedWall.LocationLine);
                            // Full circle in the XY plane with radius 1.5 × the largest width,
                            // e.g. width 0.4 gives radius 0.6.
                            var wallBorderModelArc = Arc.Create(
                                intersection.IntersectionPoint, 
                                thickness * 1.5, 
                                0,
                                2 * Math.PI,
                                XYZ.BasisX, 
                                XYZ.BasisY);
                            var wallBorderModelDetailArc = doc.Create.NewDetailCurve(
                                doc.ActiveView, 
                                wallBorderModelArc);

                            HelpModelCurvesToDelete.Add(wallBorderModelDetail.Id);
                            HelpModelCurvesToDelete.Add(wallBorderModelDetailArc.Id);

                            var og = new OverrideGraphicSettings();
                            og.SetProjectionLineColor(new Color(250, 0, 0));

                            uiDoc.ActiveGraphicalView.SetElementOverrides(wallBorderModelDetail.Id, og);
                            uiDoc.ActiveGraphicalView.SetElementOverrides(wallBorderModelDetailArc.Id, og);

                            t.Commit();
                        }
                    }
                }

                uiDoc.Selection.SetElementIds(helpWalls
                    .Select(w => w.Id)
                    .ToList());

                // Half-side of the zoom square is the largest wall width times ScaleFactor: width
                // 0.5 and ScaleFactor 10 give a square 10 wide around the averaged point, with Z
                // set to 0.
                var t2 = helpWalls.Max(w => w.Width) * Settings.Instance.ScaleFactor;
                var insPoint = new XYZ(pX / intCount, pY / intCount, pZ / intCount);
                var uiView = uiDoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == uiDoc.ActiveView.Id);
                uiView?.ZoomAndCenterRectangle(
                    new XYZ(insPoint.X - t2, insPoint.Y - t2, 0),
                    new XYZ(insPoint.X + t2, insPoint.Y + t2, 0));
            });
        }

        /// <summary>
        /// Deletes the recorded helper curves from the document they were drawn in and empties the
        /// list, all inside SafeExecute.Execute.
        /// </summary>
        public static void RemoveModelLines()
        {
            ModPlusAPI.SafeExecute.Execute(() =>
            {
                var doc = HelpModelCurvesDocument;
                // The ids of a closed document are dropped. With nothing recorded, no transaction
                // is opened.
                if (doc?.IsValidObject != true)
                    HelpModelCurvesToDelete.Clear();
                if (HelpModelCurvesToDelete.Any())
                {
                    using (var t3 = new Transaction(doc, ModPlusAPI.Language.GetItem("h143")))
                    {
                        t3.Start();
                        // Ids that no longer resolve to an element, for example curves the user
                        // already deleted, are left out of the Delete call.
                        doc.Delete(HelpModelCurvesToDelete.Where(id => doc.GetElement(id) != null).ToList());
                        HelpModelCurvesToDelete.Clear();
                        t3.Commit();
                    }
                }
            });
        }
    }
}
