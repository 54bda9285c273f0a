/*
 * Lets the user draw an arc and finds where it crosses drawing boundaries, ordered along the arc,
 * for dimensioning by the shared DimensionService. The base constructor prompts for the centre
 * (StartPoint) and the arc start, which fix the radius. Each drag sample then moves the arc end,
 * the base Sampler recomputes the intersections, and the preview draws the dimensions plus the arc
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using HostMgd.ApplicationServices;
using HostMgd.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using solnoriaDimByLine.Configurations;
using solnoriaDimByLine.Services;
using solnoriaDimByLine.Utils;
using ModPlusAPI;

namespace solnoriaDimByLine.Jig
{
    /// <summary>
    /// Выбор окружности и определение пересечений с ней границ (в режиме захвата)
    /// </summary>
    public class ArcIntersectionJig : BaseDimensionJig
    {
        private Point3d _arcStartPoint;
        private readonly double _radius;
        private Point3d _arcEndPoint;
        private List<Point3d> _intersectionPoints;

        /// <summary>
        /// Выбор окружности и определение пересечений с ней границ (в режиме захвата)
        /// </summary>
        public ArcIntersectionJig(DimensionService dimensionService, Configuration configuration)
            : base(dimensionService, configuration)
        {
            _intersectionPoints = [];
            // The base constructor has already run InitializeStartGeometryCore, so both picked
            // points are set here. The radius is their distance, e.g. centre (0,0) and start
            // (30,40) give 50, and the arc begins with zero sweep.
            _arcEndPoint = _arcStartPoint;
            _radius = StartPoint.DistanceTo(_arcStartPoint);
        }

        /// <summary>
        /// Точки пересечения
        /// </summary>
        public List<Point3d> IntersectionPoints => _intersectionPoints;

        public double Radius => _radius;

        /// <inheritdoc />
        protected override SamplerStatus SamplerCore(Point3d currentPoint)
        {
            // The raw cursor is stored; only its angle about the centre is used, so it need not
            // lie on the circle.
            _arcEndPoint = currentPoint;
            return SamplerStatus.OK;
        }

        /// <inheritdoc />
        protected override void InitializeStartGeometryCore()
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            var userInput0 = new PromptPointOptions($"\n{Language.GetItem("msg4")}") { AllowNone = true };
            var getStartPointResult = ed.GetPoint(userInput0);
            if (getStartPointResult.Status != PromptStatus.OK)
            {
                IsCanceledByUser = true;
                return;
            }

            StartPoint = getStartPointResult.Value;

            var userInput = new PromptPointOptions($"\n{Language.GetItem("msg5")}")
            {
                UseBasePoint = true,
                BasePoint = StartPoint,
                AllowNone = true
            };
            var getArcStartPointResult = ed.GetPoint(userInput);
            if (getArcStartPointResult.Status != PromptStatus.OK)
            {
                IsCanceledByUser = true;
                return;
            }

            _arcStartPoint = getArcStartPointResult.Value;
            // The drag prompt measures from the arc start.
            BasePoint = _arcStartPoint;
        }

        /// <inheritdoc />
        protected override void UpdateIntersections()
        {
            var curZ = Vector3d.ZAxis;
            var plane = new Plane(Point3d.Origin, curZ);
            // Start and end angles are measured about the centre on the world XY plane, and the
            // arc runs counterclockwise between them.
            using var arcGeometric = new Arc(
                StartPoint, _radius, StartPoint.GetVectorTo(_arcStartPoint).AngleOnPlane(plane),
                StartPoint.GetVectorTo(_arcEndPoint).AngleOnPlane(plane));

            // Sorting by polar angle measured from the arc start orders the points along the arc,
            // also when the arc crosses angle 0; a point at the start that rounding puts just
            // before it still sorts first.
            var startAngle = arcGeometric.StartAngle;
            // Example: start angle 350° (6.109 rad) and a point at 10° (0.175 rad) give (0.175 −
            // 6.109 + 6.283) mod 6.283 = 0.349. That is 20° along the arc, so the point sorts
            // after any points between 350° and 360°.
            _intersectionPoints = EntityUtils.FindIntersections(arcGeometric, Configuration)
                .OrderBy(pt => (StartPoint.GetVectorTo(pt).AngleOnPlane(plane) - startAngle + 2 * System.Math.PI + 1e-9)
                               % (2 * System.Math.PI))
                .ToList();
        }

        /// <inheritdoc />
        protected override void DrawDimensionPreview(WorldDraw draw)
        {
            DimensionService.UpdateAndDraw(draw, _intersectionPoints, StartPoint, _radius, GroupEqualDimensions);

            // Without a geometry channel, only the dimension preview is produced.
            if (draw.Geometry == null) return;

            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            using var arcGeometric = new Arc(
                StartPoint, _radius, StartPoint.GetVectorTo(_arcStartPoint).AngleOnPlane(plane),
                StartPoint.GetVectorTo(_arcEndPoint).AngleOnPlane(plane));
            draw.Geometry.Draw(arcGeometric);
        }

        /// <inheritdoc />
        protected override bool IsSignificantCursorChange(Point3d cursorPoint)
        {
            // With ortho, polar tracking or object snap on, every sample is redrawn.
            if (JigHelper.IsOrthoOrPolarEnabled())
                return true;

            var snappedPoint = ProjectPointOntoCircle(cursorPoint);

            if (_arcEndPoint.IsEqualTo(snappedPoint, Tolerance.Global))
                return false;

            // Otherwise the cursor must move at least one unit along the circle; GetMinRedrawStep
            // is 1 here, since its 0 case returned above. Example: radius 100 and a 0.6° turn give
            // about 1.05 units, enough to redraw.
            return GetArcDistance(_arcEndPoint, snappedPoint) >= GetMinRedrawStep();
        }

        private double GetArcDistance(Point3d from, Point3d to)
        {
            var plane = new Plane(Point3d.Origin, Vector3d.ZAxis);
            double angleFrom = StartPoint.GetVectorTo(from).AngleOnPlane(plane);
            double angleTo = StartPoint.GetVectorTo(to).AngleOnPlane(plane);

            // The shorter way round is used: 350° and 10° differ by 20°, not 340°.
            double angleDiff = System.Math.Abs(angleTo - angleFrom);
            if (angleDiff > System.Math.PI)
                angleDiff = 2 * System.Math.PI - angleDiff;

            return _radius * angleDiff;
        }

        private Point3d ProjectPointOntoCircle(Point3d point)
        {
            var radius = StartPoint.GetVectorTo(point);
            // A cursor on the centre has no direction, so the point at angle 0 on the circle is
            // used.
            if (radius.Length < Tolerance.Global.EqualPoint)
                return StartPoint + new Vector3d(_radius, 0, 0);

            return StartPoint + radius.GetNormal() * _radius;
        }
    }
}
