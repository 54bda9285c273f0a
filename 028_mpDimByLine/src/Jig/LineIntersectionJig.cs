/*
 * Drags a straight segment from the last accepted point to the cursor and collects the points
 * where it crosses drawing entities. The base constructor runs InitializeStartGeometryCore to get
 * StartPoint. The constructor then seeds the point list and a provisional cursor point. After each
 * significant move, SamplerCore stores the cursor and UpdateIntersections intersects a temporary
 * Line with the drawing, ordering the hits by distance from the segment start.
 * DrawDimensionPreview passes the hits and DimLinePoint to DimensionService and draws the
 * rubber-band line. AcceptCurrentPoint makes the cursor point the new segment start and base
 * point.
 */
namespace mpDimByLine.Jig
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Configurations;
    using ModPlusAPI;
    using Services;
    using Utils;

    /// <inheritdoc />
    /// <summary>Jig для пересчета при определении точек на прямой</summary>
    public class LineIntersectionJig : BaseDimensionJig
    {
        private Point3d _currentPoint;
        private List<Point3d> _intersectionPoints;
        /// <summary>
        /// The field initializer runs before the base constructor, so the list exists while the
        /// start prompt runs. The list is replaced by a one-element list on each accept.
        /// </summary>
        private List<Point3d> _points = new List<Point3d>();

        /// <summary>Инициализирует новый экземпляр класса LineIntersectionJig</summary>
        public LineIntersectionJig(
            DimensionService dimensionService,
            Configuration configuration)
            : base(dimensionService, configuration)
        {
            // If the start prompt was cancelled, StartPoint is the default origin, and the handler
            // exits before dragging.
            _points.Add(StartPoint);
            // The offset gives the cursor check a non-zero reference direction before the first
            // sample. For example, a start of (0,0) gives (50,50), which is 45°.
            _currentPoint = StartPoint.Add(new Vector3d(50, 50, 0));
            _intersectionPoints = new List<Point3d>();
        }

        /// <summary>Точки пересечения</summary>
        public List<Point3d> IntersectionPoints => _intersectionPoints;

        /// <inheritdoc />
        protected override SamplerStatus SamplerCore(Point3d currentPoint)
        {
            _currentPoint = currentPoint;
            return SamplerStatus.OK;
        }

        /// <inheritdoc />
        protected override void InitializeStartGeometryCore()
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointOptions pPtOptsStart = new PromptPointOptions("\n" + Language.GetItem("msg1")) { AllowNone = true };
            var resStart = ed.GetPoint(pPtOptsStart);
            if (resStart.Status != PromptStatus.OK)
            {
                IsCanceledByUser = true;
                return;
            }

            StartPoint = resStart.Value;
            // Base point
            BasePoint = StartPoint;
        }

        /// <summary>Добавить последнюю точку в список со всеми точками</summary>
        public void AcceptCurrentPoint()
        {
            // Clear all points and accept only current
            _points = new List<Point3d> { _currentPoint };
            // The rubber band and the next segment both start from the accepted point.
            BasePoint = _currentPoint;
        }

        /// <inheritdoc />
        protected override void UpdateIntersections()
        {
            // Hits are sorted nearest-first from the segment start, so the dimensions follow the
            // drag direction.
            var segmentStart = _points.Last();
            _intersectionPoints = EntityUtils.FindIntersections(new Line(segmentStart, _currentPoint), Configuration)
                .OrderBy(pt => segmentStart.DistanceTo(pt))
                .ToList();
        }

        /// <inheritdoc />
        protected override void DrawDimensionPreview(WorldDraw draw)
        {
            // DimLinePoint stays null unless the handler sets it from the location jig.
            DimensionService.UpdateAndDraw(draw, _intersectionPoints, Configuration.GroupDimensions, DimLinePoint);

            if (draw.Geometry == null)
            {
                return;
            }

            var segmentStart = _points.Last();
            using (var line = new Line(segmentStart, _currentPoint))
            {
                draw.Geometry.Draw(line);
            }
        }

        /// <inheritdoc />
        protected override bool IsSignificantCursorChange(Point3d cursorPoint)
        {
            // Направление
            Vector3d dirCurrent = StartPoint.GetVectorTo(_currentPoint);
            // Both directions are measured from StartPoint, not from the last accepted point.
            Vector3d dirCursor = StartPoint.GetVectorTo(cursorPoint);

            // Если курсор в той же точке, что и старт - нет
            if (dirCursor.Length < Tolerance.Global.EqualPoint)
            {
                // A cursor on the start point gives a zero-length vector with no angle, so it is
                // ignored.
                return false;
            }

            // Если ORTHO, OSNAP или POLAR включены - изменения значимы
            if (JigHelper.IsOrthoOrPolarEnabled())
            {
                return true;
            }

            // Расчет угла
            var plane = new Autodesk.AutoCAD.Geometry.Plane(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis);
            // Angles fall in 0..2π. Directions just above and just below the X axis therefore give
            // values near 2π and near 0, which differ by almost a full turn.
            var angleCurrent = dirCurrent.AngleOnPlane(plane);
            var angleCursor = dirCursor.AngleOnPlane(plane);

            // Формула: угол в градусах = (radAngle) * (180 / π)
            var angleDiff = Math.Abs(angleCursor - angleCurrent) * 180 / Math.PI;
            const double sensitivity = 0.25 * Math.PI / 180; // 0.25° в радианах

            // Either a direction change or a move of at least one unit triggers a redraw. For
            // example, sliding the cursor along the same ray from (10,0) to (12,0) still redraws.
            return angleDiff >= sensitivity || _currentPoint.DistanceTo(cursorPoint) >= GetMinRedrawStep();
        }
    }
}
