/*
 * Adds a linear dimension in the active Revit view along a line the user picks. The dimension
 * measures across elements of the chosen categories in the host document and, optionally, in
 * visible links. DoWork drives everything: it fixes a work plane for the view, asks for two points
 * and collects candidate elements. It then hands each element, with its matching category
 * handlers, to one SummaryGeometryService, reads back a refined line and the references, and
 * creates the dimension in a transaction. The picking helpers return false or null on cancel so
 * DoWork can stop or skip a pass, and the sequence repeats while LoopWork is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Windows;
using mprDimByLine.Contexts;
using mprDimByLine.ExternalGraphics;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;
using View = Autodesk.Revit.DB.View;

namespace mprDimByLine.Services
{
    /// <summary>
    /// Complex work for add dimensions from revit document by line from linear elements intersections
    /// </summary>
    public class DimensionsByLineService
    {
        private readonly UIApplication _uiApplication;
        private readonly SettingsContext _settingsContext;
        private readonly UIDocument _uiDoc;
        private readonly Document _doc;

        /// <summary>
        /// Captures the active UI document and its document once; ActiveUIDocument must be non-null
        /// here, or reading its Document throws.
        /// </summary>
        public DimensionsByLineService(UIApplication application, SettingsContext settingsContext)
        {
            _uiApplication = application;
            _settingsContext = settingsContext;
            _uiDoc = application.ActiveUIDocument;
            _doc = application.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Do dimension work
        /// </summary>
        public void DoWork()
        {
            // Cancelling any Revit pick inside surfaces as Revit's OperationCanceledException and
            // ends the command quietly; any other exception is shown to the user and also ends the
            // loop.
            try
            {
                // The plane is computed before the sketch plane check because it is both the
                // source of a new sketch plane and the plane the picked points are projected onto
                // in every pass.
                Plane workPlane = GetWorkPlaneForCurrentView();
                var activeView = _uiDoc.ActiveGraphicalView;
                // A sketch plane is created only when the view has none and is not an assembly
                // view, so that point picking has a work plane to land on.
                if (activeView.SketchPlane == null && !activeView.IsAssemblyView)
                {
                    // Create work plane
                    using (Transaction t = new Transaction(_uiApplication.ActiveUIDocument.Document, "WorkPlane"))
                    {
                        t.Start();
                        var sketchPlane = SketchPlane.Create(_uiApplication.ActiveUIDocument.Document, workPlane);
                        _uiApplication.ActiveUIDocument.ActiveGraphicalView.SketchPlane = sketchPlane;
                        t.Commit();
                    }
                }

                // Each pass makes at most one dimension; a continue jumps to the while test, so
                // with LoopWork off a skipped pass ends the command.
                do
                {
                    // Cancelling the work line pick ends the whole command, even in loop mode.
                    if (!PickWorkLinePoints(out var firstPoint, out var secondPoint))
                        return;
                    var linePoints = GetWorkLine(firstPoint, secondPoint, workPlane);
                    if (linePoints == null)
                        return;
                    // Only categories flagged DimIt build the filter; Distinct drops repeats when
                    // several handlers share one built-in category.
                    var bics = _settingsContext.CurrentConfiguration.CategoryHandlers
                        .Where(ec => ec.DimIt)
                        .Select(h => h.Definition.BuiltInCategory)
                        .Distinct()
                        .ToList();
                    ElementMulticategoryFilter multiCategoryFilter = new ElementMulticategoryFilter(bics);

                    // Linked elements come first and the list is empty when ProceedLinks is off.
                    var elementsFromLinks = CollectElementsFromLinks(activeView, multiCategoryFilter);

                    // The collector is scoped to the active view, so only host elements that view
                    // shows are considered, and they are then checked for visibility and geometry.
                    var elements = new FilteredElementCollector(_doc, activeView.Id)
                        .WherePasses(multiCategoryFilter)
                        .Where(IsValidElementByVisibility)
                        .ToList();

                    // With nothing to measure in host or links, the command stops after the
                    // warning instead of moving to the next pass.
                    if (elements.Count == 0 && elementsFromLinks.Count == 0)
                    {
                        MessageBox.Show(Language.GetItem("h26"), Language.GetItem("attention"), MessageBoxIcon.Alert);
                        return;
                    }

                    // One geometry service per pass accumulates results from every element before
                    // the line and references are read back.
                    var geometryService = new SummaryGeometryService(_uiApplication, linePoints, workPlane);

                    foreach (var element in elements)
                    {
                        // Takes every handler for the element's category regardless of DimIt; the
                        // category filter above already required DimIt on at least one handler of
                        // that category.
                        var categoryHandlers = _settingsContext.CurrentConfiguration.CategoryHandlers
                            .Where(h => element.Category.Is(h.Definition.BuiltInCategory))
                            .ToList();
                        if (!categoryHandlers.Any())
                            continue;
                        // Host elements use the identity transform and no link instance.
                        geometryService.ProcessElement(element, categoryHandlers, Transform.Identity, null);
                    }

                    foreach (var tuple in elementsFromLinks)
                    {
                        foreach (var element in tuple.Item2)
                        {
                            var categoryHandlers = _settingsContext.CurrentConfiguration.CategoryHandlers
                                .Where(h => element.Category.Is(h.Definition.BuiltInCategory))
                                .ToList();
                            if (!categoryHandlers.Any())
                                continue;
                            // Linked elements carry the link's total transform and the link
                            // instance in place of the identity transform and null used for host
                            // elements.
                            geometryService.ProcessElement(
                                element,
                                categoryHandlers,
                                tuple.Item1.GetTotalTransform(),
                                tuple.Item1);
                        }
                    }

                    // A null refined line skips dimension creation for this pass.
                    linePoints = geometryService.GetImprovedWorkLine();
                    if (linePoints == null)
                        continue;

                    ReferenceArray referenceArray = geometryService.GetReferences();

                    // When this option is set, the refined line keeps its direction and length but
                    // is recentred on a picked point.
                    if (_settingsContext.PickPointForDimensionLine)
                    {
                        // provide exist points
                        var pickedPoint = PickPointForDimensionLine();
                        // A cancelled pick skips creation; the pass ends at the loop test.
                        if (pickedPoint == null)
                            continue;

                        // create new line with actual point
                        linePoints = Line.CreateBound(
                            pickedPoint - linePoints.Direction * (linePoints.Length / 2d),
                            pickedPoint + linePoints.Direction * (linePoints.Length / 2d));
                    }

                    // The transaction is named with the plugin's localized name, which becomes the
                    // undo entry.
                    using (Transaction transaction = new Transaction(
                               _doc,
                               Language.GetPluginLocalName(ModPlusConnector.Instance)))
                    {
                        transaction.Start();
                        // A dimension needs at least two references; with fewer the transaction
                        // commits with no changes.
                        if (!referenceArray.IsEmpty && referenceArray.Size >= 2)
                        {
                            // Family documents go through FamilyCreate, project documents through
                            // Create.
                            var dimension = _doc.IsFamilyDocument ?
                                _doc.FamilyCreate.NewLinearDimension(activeView, linePoints, referenceArray) :
                                _doc.Create.NewDimension(activeView, linePoints, referenceArray);
                            // referenceArray is passed by ref; when the call returns true, the
                            // first dimension is deleted and rebuilt on the same line from the
                            // array as it now stands.
                            if (dimension.TryRemoveZeroes(ref referenceArray))
                            {
                                _doc.Delete(dimension.Id);
                                if (_doc.IsFamilyDocument)
                                    _doc.FamilyCreate.NewLinearDimension(activeView, linePoints, referenceArray);
                                else
                                    _doc.Create.NewDimension(activeView, linePoints, referenceArray);
                            }
                        }

                        transaction.Commit();
                    }
                }
                while (_settingsContext.LoopWork);
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
            catch (Exception exception)
            {
                #region Send error
                ExceptionBox.Show(exception);
                #endregion
            }
            finally
            {
                // Runs on every exit, including early returns and cancellation.
                if (Registration.IsFunctionBought(ModPlusConnector.Instance) == false)
                    ReclameBox.Show();
            }
        }

        /// <summary>
        /// Pairs each link instance not hidden in the view with its elements that pass the same
        /// category filter; the search covers the whole linked document, since the host view id
        /// does not belong to it.
        /// </summary>
        private List<Tuple<RevitLinkInstance, List<Element>>> CollectElementsFromLinks(View view, ElementMulticategoryFilter multiCategoryFilter)
        {
            var result = new List<Tuple<RevitLinkInstance, List<Element>>>();
            if (_settingsContext.ProceedLinks)
            {
                var fromTypeCollector = new FilteredElementCollector(_doc, view.Id);
                var links = fromTypeCollector
                    .OfClass(typeof(RevitLinkInstance))
                    .WhereElementIsNotElementType()
                    .OfType<RevitLinkInstance>()
                    .Where(e => !e.IsHidden(view))
                    .ToList();

                foreach (var revitLinkInstance in links)
                {
                    // A failing link, such as one whose GetLinkDocument returns null because it is
                    // unloaded, is skipped without stopping the others.
                    try
                    {
                        var linkedDoc = revitLinkInstance.GetLinkDocument();
                        // Grids, levels and reference planes pass without a geometry check; other
                        // elements need non-null geometry, computed without a view.
                        var elements = new FilteredElementCollector(linkedDoc)
                            .WherePasses(multiCategoryFilter)
                            .Where(e => e is Grid || e is Level || e is ReferencePlane ||
                                        e.get_Geometry(new Options { ComputeReferences = false, IncludeNonVisibleObjects = false }) != null)
                            .ToList();

                        result.Add(new Tuple<RevitLinkInstance, List<Element>>(revitLinkInstance, elements));
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Projects both picked points onto the work plane so the line lies in it; e.g. on a plan
        /// plane at z 7, points (0,0,0) and (4,0,2) become (0,0,7) and (4,0,7).
        /// </summary>
        private Line GetWorkLine(XYZ firstPoint, XYZ secondPoint, Plane workPlane)
        {
            return Line.CreateBound(
                GeometryUtils.ProjectOnto(workPlane, firstPoint),
                GeometryUtils.ProjectOnto(workPlane, secondPoint));
        }

        /// <summary>
        /// Plans use a horizontal plane at the cut height: level project elevation 10 plus cut
        /// offset 4 puts the plane at 14, with the view origin's X and Y. Other views use a plane
        /// through the view origin, normal to the view direction.
        /// </summary>
        private Plane GetWorkPlaneForCurrentView()
        {
            var view = _uiDoc.ActiveGraphicalView;
            if (view is ViewPlan viewPlan)
            {
                var cutPlaneHeight = viewPlan.GetViewRange().GetOffset(PlanViewPlane.CutPlane);
                var planeHeight = cutPlaneHeight + viewPlan.GenLevel.ProjectElevation;
                var origin = new XYZ(viewPlan.Origin.X, viewPlan.Origin.Y, planeHeight);
                return Plane.CreateByNormalAndOrigin(viewPlan.ViewDirection, origin);
            }

            return Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);
        }

        /// <summary>
        /// Pick first and last point
        /// </summary>
        /// <param name="firstPoint">first point</param>
        /// <param name="secondPoint">last point</param>
        /// <returns>Pick points is success</returns>
        private bool PickWorkLinePoints(out XYZ firstPoint, out XYZ secondPoint)
        {
            firstPoint = null;
            secondPoint = null;
            try
            {
                // Loops until both points exist; the first point is kept once picked, and the next
                // pass asks for the second.
                do
                {
                    if (firstPoint == null)
                    {
                        if (_settingsContext.ObjectSnap)
                        {
                            firstPoint = _uiApplication.ActiveUIDocument.Selection.PickPoint(
                                ObjectSnapTypes.Endpoints | ObjectSnapTypes.Midpoints | ObjectSnapTypes.WorkPlaneGrid |
                                ObjectSnapTypes.Centers | ObjectSnapTypes.Perpendicular | ObjectSnapTypes.Points,
                                Language.GetItem("h27"));
                        }
                        else
                        {
                            firstPoint = _uiApplication.ActiveUIDocument.Selection.PickPoint(
                                ObjectSnapTypes.None,
                                Language.GetItem("h27"));
                        }
                    }
                    else if (secondPoint == null)
                    {
                        // The preview jig from the first point appears only in plan views with
                        // PreviewLine on; the using block disposes it once the second pick returns
                        // or throws.
                        using (LineJig lineJig = _uiDoc.ActiveView is ViewPlan && _settingsContext.PreviewLine
                                   ? new LineJig(_uiApplication) { DrawingServer = { BasePoint = firstPoint } }
                                   : null)
                        {
                            lineJig?.DrawJig();
                            if (_settingsContext.ObjectSnap)
                            {
                                secondPoint = _uiApplication.ActiveUIDocument.Selection.PickPoint(
                                    ObjectSnapTypes.Endpoints | ObjectSnapTypes.Midpoints | ObjectSnapTypes.WorkPlaneGrid |
                                    ObjectSnapTypes.Centers | ObjectSnapTypes.Perpendicular | ObjectSnapTypes.Points,
                                    Language.GetItem("h28"));
                            }
                            else
                            {
                                secondPoint = _uiApplication.ActiveUIDocument.Selection.PickPoint(
                                    ObjectSnapTypes.None,
                                    Language.GetItem("h28"));
                            }
                        }
                    }

                    if (firstPoint != null && secondPoint != null)
                    {
                        // Coincident points are rejected: both are cleared and picking restarts
                        // from the first point, since a zero-length bound line cannot be built.
                        if (firstPoint.IsAlmostEqualTo(secondPoint))
                        {
                            firstPoint = secondPoint = null;
                            MessageBox.Show(Language.GetItem("h29"), MessageBoxIcon.Alert);
                        }
                    }
                }
                while (firstPoint == null || secondPoint == null);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Returning false lets DoWork end the command without seeing the exception.
                return false;
            }
            catch (Exception exception)
            {
                #region Send error
                ExceptionBox.Show(exception);
                #endregion

                return false;
            }
        }

        /// <summary>
        /// Returns the picked point, or null on cancel or error, with the same snap choice as the
        /// work line picks.
        /// </summary>
        private XYZ PickPointForDimensionLine()
        {
            try
            {
                if (_settingsContext.ObjectSnap)
                {
                    return _uiApplication.ActiveUIDocument.Selection.PickPoint(
                        ObjectSnapTypes.Endpoints | ObjectSnapTypes.Midpoints | ObjectSnapTypes.WorkPlaneGrid |
                        ObjectSnapTypes.Centers | ObjectSnapTypes.Perpendicular | ObjectSnapTypes.Points,
                        Language.GetItem("h33"));
                }

                return _uiApplication.ActiveUIDocument.Selection.PickPoint(
                    ObjectSnapTypes.None,
                    Language.GetItem("h33"));
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception exception)
            {
                #region Send error
                ExceptionBox.Show(exception);
                #endregion

                return null;
            }
        }

        /// <summary>
        /// Grids, levels and reference planes are accepted outright; any other element must not be
        /// hidden in the active view and must yield geometry for that view with non-visible objects
        /// excluded.
        /// </summary>
        private bool IsValidElementByVisibility(Element e)
        {
            if (e is Grid || e is Level || e is ReferencePlane)
                return true;
            Options options = new Options
            {
                ComputeReferences = false,
                View = _uiDoc.ActiveGraphicalView,
                IncludeNonVisibleObjects = false
            };
            if (e.IsHidden(_uiDoc.ActiveGraphicalView))
                return false;
            if (e.get_Geometry(options) == null)
                return false;
            return true;
        }
    }
}
