/*
 * Drags an arc around a picked centre and collects the points where that arc meets drawing
 * entities. The base constructor first runs InitializeStartGeometryCore, which asks for the centre
 * (StartPoint) and a second point that fixes the radius and the start angle. Each significant
 * cursor move becomes the arc end through SamplerCore. UpdateIntersections then rebuilds a
 * temporary Arc in the XY plane and stores the hits sorted along the sweep. DrawDimensionPreview
 * passes those points, the centre and the radius to DimensionService and draws the arc itself.
 * Cursor movement is measured as arc length on the circle, so moving toward or away from the
 * centre does not count.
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
    /// <summary>Жиг для пересчета при определении точек на дуге</summary>
    public class ArcIntersectionJig : BaseDimensionJig
    {
        /// <summary>
        /// The second picked point. It fixes the start angle and the radius.
        /// </summary>
        private Point3d _arcStartPoint;
        private readonly double _radius;
        /// <summary>
        /// The latest sampled cursor point. Only its direction from the centre matters, because it
        /// is used solely as an end angle.
        /// </summary>
        private Point3d _arcEndPoint;
        private List<Point3d> _intersectionPoints;

        /// <inheritdoc />
        /// <summary>Инициализирует новый экземпляр класса ArcIntersectionJig</summary>
        public ArcIntersectionJig(
            DimensionService dimensionService,
            Configuration configuration)
            : base(dimensionService, configuration)
        {
            _intersectionPoints = new List<Point3d>();
            // The base constructor has already run the prompts, so _arcStartPoint is set here and
            // the arc starts with zero sweep. For example, centre (0,0) and a second pick at
            // (10,0) give a radius of 10.
            _arcEndPoint = _arcStartPoint;
            _radius = StartPoint.DistanceTo(_arcStartPoint);
        }

        /// <summary>Точки пересечения</summary>
        public List<Point3d> IntersectionPoints => _intersectionPoints;

        /// <summary>Радиус</summary>
        public double Radius => _radius;

        /// <inheritdoc />
        protected override SamplerStatus SamplerCore(Point3d currentPoint)
        {
            // The raw cursor point is stored unprojected. That is enough because the arc end angle
            // depends only on the direction from the centre.
            _arcEndPoint = currentPoint;
            return SamplerStatus.OK;
        }

        /// <inheritdoc />
        protected override void InitializeStartGeometryCore()
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // With AllowNone, an empty Enter returns None. Any status other than OK marks the jig
            // cancelled, and the handler then exits.
            PromptPointOptions pPtOptsStart = new PromptPointOptions("\n" + Language.GetItem("msg4")) { AllowNone = true };
            var resStart = ed.GetPoint(pPtOptsStart);
            if (resStart.Status != PromptStatus.OK)
            {
                IsCanceledByUser = true;
                return;
            }

            StartPoint = resStart.Value;
            PromptPointOptions pPtOpts = new PromptPointOptions("\n" + Language.GetItem("msg5"))
            { UseBasePoint = true, BasePoint = StartPoint, AllowNone = true };
            var result = ed.GetPoint(pPtOpts);
            if (result.Status != PromptStatus.OK)
            {
                IsCanceledByUser = true;
                return;
            }

            _arcStartPoint = result.Value;
            // The rubber band during the drag runs from the arc start point, not from the centre.
            BasePoint = _arcStartPoint;
        }

        /// <inheritdoc />
        protected override void UpdateIntersections()
        {
            // AngleOnPlane on the world XY plane gives counterclockwise angles in 0..2π. The arc
            // therefore always sweeps counterclockwise from the start angle to the end angle.
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            using (var arc = new Arc(
                StartPoint,
                _radius,
                StartPoint.GetVectorTo(_arcStartPoint).AngleOnPlane(plane),
                StartPoint.GetVectorTo(_arcEndPoint).AngleOnPlane(plane)))
            {
                // Points are ordered by their angle measured from the arc start, that is by
                // position along the arc, also when the sweep crosses angle zero; a point at the
                // start that rounding puts just before it still sorts first.
                var arcStartAngle = arc.StartAngle;
                // Example in degrees: with a start angle of 350°, a point at 355° sorts at about
                // 5° and a point at 10° sorts at about 20°. The point at 10° comes second, even
                // though its raw angle is smaller.
                _intersectionPoints = EntityUtils.FindIntersections(arc, Configuration)
                    .OrderBy(pt => (StartPoint
                        .GetVectorTo(pt)
                        .AngleOnPlane(plane) - arcStartAngle + (2 * Math.PI) + 1e-9) % (2 * Math.PI))
                    .ToList();
            }
        }

        /// <inheritdoc />
        protected override void DrawDimensionPreview(WorldDraw draw)
        {
            // The service preview is drawn even when no geometry context is available. Only the
            // arc outline needs draw.Geometry.
            DimensionService.UpdateAndDraw(draw, _intersectionPoints, StartPoint, _radius, GroupEqualDimensions);

            if (draw.Geometry == null)
            {
                return;
            }

            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            using (var arc = new Arc(
                StartPoint,
                _radius,
                StartPoint.GetVectorTo(_arcStartPoint).AngleOnPlane(plane),
                StartPoint.GetVectorTo(_arcEndPoint).AngleOnPlane(plane)))
            {
                draw.Geometry.Draw(arc);
            }
        }

        /// <inheritdoc />
        protected override bool IsSignificantCursorChange(Point3d cursorPoint)
        {
            // If ORTHO, OSNAP or POLAR are enabled - ignore resolution check
            if (JigHelper.IsOrthoOrPolarEnabled())
            {
                // With a snapping or ortho mode on, every sample counts, so snapped positions are
                // never filtered out.
                return true;
            }

            // Projecting onto the circle removes radial movement from the comparison.
            var projectedPoint = ProjectPointOntoCircle(cursorPoint);

            // If curentPoint equals lastJigPoint - ignore
            if (_arcEndPoint.IsEqualTo(projectedPoint, Tolerance.Global))
            {
                return false;
            }

            // Calculate rotation angle
            var change = GetArcDistance(_arcEndPoint, projectedPoint);

            // The snapping case has already returned, so the step here is 1. With radius 10, a
            // turn of 0.1 rad gives 1 unit of arc and triggers a redraw.
            return change >= GetMinRedrawStep();
        }

        /// <summary>
        /// Returns the shorter way round the circle between the two directions. For example, angles
        /// of 0.1 and 6.2 rad differ by 6.1, which exceeds π, so the difference becomes 2π − 6.1 ≈
        /// 0.18 and the result is 0.18 times the radius.
        /// </summary>
        private double GetArcDistance(Point3d from, Point3d to)
        {
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            var startAngle = StartPoint.GetVectorTo(from).AngleOnPlane(plane);
            var endAngle = StartPoint.GetVectorTo(to).AngleOnPlane(plane);

            double angleDiff = Math.Abs(endAngle - startAngle);
            if (angleDiff > Math.PI)
            {
                angleDiff = 2 * Math.PI - angleDiff;
            }

            return _radius * angleDiff;
        }

        /// <summary>
        /// Returns the point on the circle in the cursor's direction. A cursor on the centre has no
        /// direction and maps to the point at angle zero.
        /// </summary>
        private Point3d ProjectPointOntoCircle(Point3d point)
        {
            // Направление на курсор
            Vector3d direction = StartPoint.GetVectorTo(point);

            // Если курсор находится в центре, берём произвольное направление
            if (direction.Length < Tolerance.Global.EqualPoint)
            {
                // Например, направление вдоль оси X
                return StartPoint + new Vector3d(_radius, 0, 0);
            }

            // Нормализуем и масштабируем до радиуса
            return StartPoint + (direction.GetNormal() * _radius);
        }
    }
}
