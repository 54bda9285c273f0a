/*
 * Draws a flat 2D preview of a floor slab and one selected opening on a ModPlus DrawingDocument.
 * SetFloorPreview clears the canvas, converts the floor's top-face edges to millimetre lines and
 * arcs in the XY plane, records the lower-left bound and decides whether to turn the drawing by a
 * quarter turn. SetFloorOpeningPreview then replaces only the opening shapes, found by their
 * "Opening" note, reusing that stored bound and rotation flag so the opening lines up with the
 * floor. For this reason the floor must be shown before its openings. Only lines and arcs are
 * drawn, and colours follow the window's theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI.DrawingControl;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using pelleLia.Models;
using pelleLia.Views;
using ModPlusStyle;

namespace pelleLia.ViewModels
{
    public class OpeningsPreviewViewModel : ObservableObject
    {
        /// <summary>
        /// Kept for its resources: the black brush for the floor outline and the theme used to
        /// choose the opening colours.
        /// </summary>
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Lower-left corner of the floor in millimetres, taken before any rotation; both floor and
        /// opening curves are rotated about this point.
        /// </summary>
        private double _minX;
        private double _minY;
        /// <summary>
        /// Set by SetFloorPreview and read by SetFloorOpeningPreview, so the opening is rotated
        /// only when the floor is.
        /// </summary>
        private bool _rotate;

        public OpeningsPreviewViewModel(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Document = new DrawingDocument();
        }

        public DrawingDocument Document { get; }

        public void SetFloorPreview(AdvancedFloor advancedFloor)
        {
            // Reset and clear come before the null check, so passing null leaves an empty canvas
            // with no rotation.
            _rotate = false;
            Document.GeometryCollection.Clear();
            if (advancedFloor == null)
                return;
            try
            {
                var curves = GetFloorCurves(advancedFloor).ToList();
                if (curves.Any())
                {
                    var xList = new List<double>();
                    var yList = new List<double>();
                    // Tessellated points are used instead of endpoints, so an arc bulging past its
                    // ends still widens the bounds.
                    foreach (var point in curves.SelectMany(curve => curve.Tessellate()))
                    {
                        xList.Add(point.X);
                        yList.Add(point.Y);
                    }

                    _minX = xList.Min();
                    var maxX = xList.Max();
                    _minY = yList.Min();
                    var maxY = yList.Max();
                    // The 100 added to each span keeps the ratio finite for a zero-width outline
                    // and damps it for narrow slabs; for example, 1000 wide by 3000 tall gives dX
                    // 1100, dY 3100, ratio about 2.8, so the floor is rotated.
                    var dX = Math.Abs(maxX - _minX) + 100;
                    var dY = Math.Abs(maxY - _minY) + 100;

                    // Если плита сильно вытянута в высоту - разворачиваем её
                    if (dY > dX && dY / dX > 2)
                    {
                        // Bounds are not recomputed after rotation, and _minX/_minY remain the
                        // pre-rotation values that the opening preview uses as its pivot.
                        _rotate = true;
                        curves = GetRotatedCurves(curves).ToList();
                    }

                    var color = ((System.Windows.Media.SolidColorBrush)_mainWindow.Resources["BlackBrush"]).Color;

                    foreach (var curve in curves)
                    {
                        // Curves that are neither Line nor Arc are skipped without drawing
                        // anything.
                        switch (curve)
                        {
                            case Line line:
                                Document.AddNewGeometry(CreateFloorContourLine(line, color), false);
                                break;
                            case Arc arc:
                                Document.AddNewGeometry(CreateFloorContourArc(arc, color), false);
                                break;
                        }
                    }

                    // Zoom to fit is requested only here; opening previews are drawn inside this
                    // extent and do not re-zoom.
                    Document.ZoomAllRequest();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        public void SetFloorOpeningPreview(FloorOpening floorOpening)
        {
            try
            {
                // Removal happens before the null check, so a null opening clears the previous
                // opening and leaves the floor.
                RemoveOpeningsContours();
                if (floorOpening == null)
                    return;

                var curves = GetOpeningCurves(floorOpening);
                var boundaryCurves = GetOpeningBoundingBoxCurves(floorOpening);
                // Uses the floor's flag and pivot, so if the preview shows another floor, or no
                // floor, the opening may not line up.
                if (_rotate)
                {
                    curves = GetRotatedCurves(curves);
                    boundaryCurves = GetRotatedCurves(boundaryCurves);
                }

                // Контур ограничивающего бокса - толщиной 1 и зелёным
                var color = IsDarkTheme() ? System.Windows.Media.Colors.GreenYellow : System.Windows.Media.Colors.Green;
                // Only Line curves from the bounding box are drawn, which matches
                // GetOpeningBoundingBoxCurves yielding lines only.
                foreach (var curve in boundaryCurves)
                {
                    if (curve is Line line)
                        Document.AddNewGeometry(CreateOpeningContourLine(line, color, 1), false);
                }

                // Контур отверстия толщиной 2 и красным
                color = IsDarkTheme() ? System.Windows.Media.Colors.OrangeRed : System.Windows.Media.Colors.Red;
                foreach (var curve in curves)
                {
                    switch (curve)
                    {
                        case Line line:
                            Document.AddNewGeometry(CreateOpeningContourLine(line, color, 2), false);
                            break;
                        case Arc arc:
                            Document.AddNewGeometry(CreateOpeningContourArc(arc, color), false);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private void RemoveOpeningsContours()
        {
            // The loop runs backwards so that RemoveAt does not shift items that are still to be
            // checked.
            for (int i = Document.GeometryCollection.Count - 1; i >= 0; i--)
            {
                // Floor contours have no note, so only shapes built by the opening helpers match
                // here.
                if (Document.GeometryCollection[i].Note == "Opening")
                    Document.GeometryCollection.RemoveAt(i);
            }
        }

        private ModPlusAPI.DrawingControl.Geometry.Line CreateFloorContourLine(Autodesk.Revit.DB.Line line, System.Windows.Media.Color color)
        {
            var p1 = new System.Windows.Point(line.GetEndPoint(0).X, line.GetEndPoint(0).Y);
            var p2 = new System.Windows.Point(line.GetEndPoint(1).X, line.GetEndPoint(1).Y);

            // The shape is read-only and cannot be selected, so the preview is for display only;
            // it carries no note, so RemoveOpeningsContours keeps it.
            var l = new ModPlusAPI.DrawingControl.Geometry.Line(p1, p2)
            {
                BorderColor = color,
                BorderThickness = 1,
                IsReadOnly = true,
                CanBeSelected = false
            };

            return l;
        }

        private ModPlusAPI.DrawingControl.Geometry.Line CreateOpeningContourLine(Autodesk.Revit.DB.Line line, System.Windows.Media.Color color, double borderThickness)
        {
            var p1 = new System.Windows.Point(line.GetEndPoint(0).X, line.GetEndPoint(0).Y);
            var p2 = new System.Windows.Point(line.GetEndPoint(1).X, line.GetEndPoint(1).Y);

            var l = new ModPlusAPI.DrawingControl.Geometry.Line(p1, p2)
            {
                BorderColor = color,
                BorderThickness = borderThickness,
                IsReadOnly = true,
                CanBeSelected = false,
                Note = "Opening"
            };

            return l;
        }

        private ModPlusAPI.DrawingControl.Geometry.Arc CreateFloorContourArc(Autodesk.Revit.DB.Arc arc, System.Windows.Media.Color color)
        {
            var p1 = new System.Windows.Point(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y);
            var p2 = new System.Windows.Point(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y);
            // With normalized set to true, parameter 0.5 gives the arc's midpoint; start, mid and
            // end are passed in that order to define a three-point arc.
            var p3 = new System.Windows.Point(
                arc.ComputeDerivatives(.5, true).Origin.X,
                arc.ComputeDerivatives(.5, true).Origin.Y);

            var a = new ModPlusAPI.DrawingControl.Geometry.Arc(p1, p3, p2)
            {
                BorderColor = color,
                BorderThickness = 1,
                IsReadOnly = true,
                CanBeSelected = false
            };

            return a;
        }

        private ModPlusAPI.DrawingControl.Geometry.Arc CreateOpeningContourArc(Autodesk.Revit.DB.Arc arc, System.Windows.Media.Color color)
        {
            var p1 = new System.Windows.Point(arc.GetEndPoint(0).X, arc.GetEndPoint(0).Y);
            var p2 = new System.Windows.Point(arc.GetEndPoint(1).X, arc.GetEndPoint(1).Y);
            var p3 = new System.Windows.Point(
                arc.ComputeDerivatives(.5, true).Origin.X,
                arc.ComputeDerivatives(.5, true).Origin.Y);

            var a = new ModPlusAPI.DrawingControl.Geometry.Arc(p1, p3, p2)
            {
                BorderColor = color,
                BorderThickness = 2,
                IsReadOnly = true,
                CanBeSelected = false,
                Note = "Opening"
            };

            return a;
        }

        private IEnumerable<Curve> GetFloorCurves(AdvancedFloor advancedFloor)
        {
            // Only the top face is used, and each of its edge loops is included, so holes in the
            // face are drawn along with the outer edge.
            foreach (EdgeArray edgeLoop in advancedFloor.Geometry.TopFace.EdgeLoops)
            {
                foreach (Edge edge in edgeLoop)
                {
                    var c = edge.AsCurve();
                    switch (c)
                    {
                        case Autodesk.Revit.DB.Line line:
                            yield return GetLineInMm(line);
                            break;
                        case Autodesk.Revit.DB.Arc arc:
                            yield return GetArcInMm(arc);
                            break;
                    }
                }
            }
        }

        private IEnumerable<Curve> GetOpeningCurves(FloorOpening floorOpening)
        {
            // A single-formed opening is drawn from its real boundary curves; any other opening is
            // drawn as its bounding box.
            var curves = floorOpening.IsSingleFormed ?
                 floorOpening.Boundaries.SelectMany(c => c.Curves.Select(i => i.Curve)) :
                floorOpening.BoundingBox.Curves.Select(c => c.Curve);
            foreach (var curve in curves)
            {
                switch (curve)
                {
                    case Autodesk.Revit.DB.Line line:
                        yield return GetLineInMm(line);
                        break;
                    case Autodesk.Revit.DB.Arc arc:
                        yield return GetArcInMm(arc);
                        break;
                }
            }
        }

        private IEnumerable<Curve> GetOpeningBoundingBoxCurves(FloorOpening floorOpening)
        {
            foreach (var curve in floorOpening.BoundingBox.Curves.Select(c => c.Curve))
            {
                switch (curve)
                {
                    case Autodesk.Revit.DB.Line line:
                        yield return GetLineInMm(line);
                        break;
                }
            }
        }

        private IEnumerable<Curve> GetRotatedCurves(IEnumerable<Curve> curves)
        {
            // A rotation of -π/2 about the Z axis turns the drawing clockwise about (_minX,
            // _minY); it is computed when enumeration starts, so the fields must be set by then.
            var tr = Transform.CreateRotationAtPoint(XYZ.BasisZ, -Math.PI / 2, new XYZ(_minX, _minY, 0));
            foreach (var curve in curves)
            {
                yield return curve.CreateTransformed(tr);
            }
        }

        private static Autodesk.Revit.DB.Arc GetArcInMm(Autodesk.Revit.DB.Arc arc)
        {
            var startPoint = arc.GetEndPoint(0);
            var endPoint = arc.GetEndPoint(1);
            var middlePoint = arc.ComputeDerivatives(.5, true).Origin;

            // Arc.Create takes the two ends and then a point on the arc; coordinates are converted
            // with FtToMm and Z is set to 0, which flattens the arc onto the XY plane.
            return Autodesk.Revit.DB.Arc.Create(
                new XYZ(startPoint.X.FtToMm(), startPoint.Y.FtToMm(), 0),
                new XYZ(endPoint.X.FtToMm(), endPoint.Y.FtToMm(), 0),
                new XYZ(middlePoint.X.FtToMm(), middlePoint.Y.FtToMm(), 0));
        }

        private static Autodesk.Revit.DB.Line GetLineInMm(Autodesk.Revit.DB.Line line)
        {
            var startPoint = line.GetEndPoint(0);
            var endPoint = line.GetEndPoint(1);
            // Like GetArcInMm, this drops Z, so the preview is a plan projection in millimetres.
            return Autodesk.Revit.DB.Line.CreateBound(
                new XYZ(startPoint.X.FtToMm(), startPoint.Y.FtToMm(), 0),
                new XYZ(endPoint.X.FtToMm(), endPoint.Y.FtToMm(), 0));
        }

        private bool IsDarkTheme()
        {
            return ThemeManager.GetTheme(_mainWindow.Resources).IsDark;
        }
    }
}
